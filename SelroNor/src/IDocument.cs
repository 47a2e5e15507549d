namespace SelroNor
{
    /// <summary>
    /// The document the views show (the data model at the root of the tree). A view that selects,
    /// refreshes or updates something tells the document, which passes it on to every open view.
    /// </summary>
    public interface IDocument
    {
        void Attach(IView view);

        void OnSelect(object sender, ESelectable selectable);

        void OnRefresh(object sender, ESelectable selectable);

        void OnUpdate(object sender, object param);
    }

    /// <summary>A window that shows a document; the document hands itself over on Attach.</summary>
    public interface IView
    {
        void SetDocument(IDocument doc);
    }
}
