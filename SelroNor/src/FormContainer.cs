using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// A value chosen in a form of its own, for a property grid row (dynamicGridContent.addForm): the row
    /// shows ToString(), its "..." button shows the dialog and OKClicked takes the choice on OK.
    /// </summary>
    public class FormContainer
    {
        /// <summary>The form shown by ShowDialog.</summary>
        public Form frm;

        public virtual DialogResult ShowDialog() => frm != null ? frm.ShowDialog() : DialogResult.None;

        /// <summary>Runs after the dialog closed with OK.</summary>
        public virtual void OKClicked()
        {
        }
    }

    public partial class dynamicGridContent
    {
        /// <summary>A row showing the container's text; its button shows the container's dialog.</summary>
        public dynamicEntry addForm(string name, FormContainer container, string description = "")
        {
            dynamicEntry e = null;
            e = addTextButton(name, () => container?.ToString() ?? "", () =>
            {
                if (container != null && container.ShowDialog() == DialogResult.OK)
                {
                    container.OKClicked();
                    e.onChanged?.Invoke();
                }
            }, description);
            return e;
        }
    }
}
