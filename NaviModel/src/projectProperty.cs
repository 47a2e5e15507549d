using System.Collections.Generic;
using Alvetro.Common.Licence;
using Alvetro.Utils;
using Path = System.IO.Path;

namespace NaviModel
{

    /// <summary>
    /// Stands in for a missing string property. It is always disabled and invalid, and writes to it
    /// are ignored.
    /// </summary>
    public class NullString : IProjectString, IProjectProperty
    {
        public string getValue()
        {
            return "";
        }
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
        public void setValue(string d)
    {
    }
    }
    public class NullNumeric : IProjectNumeric, IProjectProperty
    {
        public double getValue()
        {
            // NaN marks that there is no value and no range.
            return double.NaN;
        }
        public string getUnit()
        {
            return null;
        }
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
        public void setValue(double d)
        {
        }
        public double getMin()
        {
            return double.NaN;
        }
        public double getMax()
        {
            return double.NaN;
        }
    }
    /// <summary>
    /// errorhandling. existing only in order to returning null being forbidden
    /// </summary>
    public class NullEnum : IProjectEnum, IProjectProperty
    {
        public List<string> getChoices()
        {
            return new List<string>();
        }
        /// <summary>
        /// -1 means that nothing is selected, and the choice list is empty.
        /// </summary>
        public int getSelectedItem()
        {
            return -1;
        }
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
        public void setSelectedItem(int index)
        {
        }
    }
    /// <summary>
    /// errorhandling. existing only in order to returning null being forbidden
    /// </summary>
    public class NullBool : IProjectBool, IProjectProperty
    {
        /// <summary>
        /// value displayed in the datagrid next to the property
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap Icon()
        {
            return null;
        }
        /// <summary>
        /// value displayed in the datagrid next to the property
        /// </summary>
        /// <returns></returns>
        public bool isChecked()
        {
            return false;
        }
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
        /// <summary>
        /// toggles the value of the bool property
        /// </summary>
        public void toggle()
        {
        }
    }
    /// <summary>
    /// errorhandling. existing only in order to returning null being forbidden
    /// </summary>
    public class NullState : IProjectState, IProjectProperty
    {
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
        public string getValue()
        {
            // The text shown in place of a state value.
            return "N/A";
        }

        public string getAttributes()
        {
            return string.Empty;
        }

        public string getType()
        {
            return "";  
        }
    }
    /// <summary>
    /// errorhandling. existing only in order to returning null being forbidden
    /// </summary>
    public class NullButton : IProjectButton, IProjectProperty
    {
        /// <summary>
        /// performs the action
        /// </summary>
        public void execute()
        {
            // Clicking a missing button shows an error rather than doing nothing silently.
            EMessageBox.ShowError("No action selected", "Button click error");
        }
        /// <summary>
        /// value displayed in the datagrid next to the property
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap Icon()
        {
            return null;
        }
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
    }
    public class NullTextCommand : IProjectTextCommand, IProjectProperty
    {
        /// <summary>
        /// performs the action
        /// </summary>
        public void execute(string s)
        {
            EMessageBox.ShowError("No action selected", "Button click error");
        }
        /// <summary>
        /// value displayed in the datagrid next to the property
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap Icon()
        {
            return null;
        }
        public bool isEnabled()
        {
            return false;
        }
        public bool isValid()
        {
            return false;
        }
    }
    /// <summary>
    /// A button backed by delegates. A null action does nothing, and a null enabled check means the
    /// button is always enabled.
    /// </summary>
    public class CallbackProjectButton : IProjectButton
    {
        private System.Action action;
        private System.Func<bool> enabled;
        public CallbackProjectButton(System.Action action, System.Func<bool> enabled)
        {
            this.action = action;
            this.enabled = enabled;
        }
        public void execute()
        {
            action?.Invoke();
        }
        public System.Drawing.Bitmap Icon()
        {
            return null;
        }
        public bool isEnabled()
        {
            if (enabled == null)
            {
                return true;
            }
            return enabled();
        }
        public bool isValid()
        {
            return true;
        }
    }
}
