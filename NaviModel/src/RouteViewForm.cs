namespace NaviModel
{
    /// <summary>
    /// The window of a route graph view (RouteProfile): a free drawing window, docked at the
    /// bottom, whose layout key names the view so MainForm can restore it.
    /// </summary>
    public class RouteViewForm : FreeDrawGraphicsForm
    {
        public RouteViewForm(RouteProfile owner) : base(owner, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom) { }

        public static string s_GetPersistString() { return "RouteViewForm"; }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
        }
    }
}
