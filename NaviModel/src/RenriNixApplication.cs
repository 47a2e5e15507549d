/*
 * Base for an application kind: subclasses declare its type, plugin assemblies and project
 * extension. By default, project creation does nothing, data import is allowed and no import
 * questions are asked.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace NaviModel
{
	public abstract class RenriNixApplication
	{
        public abstract ApplicationType GetApplicationType();
        public abstract List<Assembly> PluginAssemblies();
        public abstract string GetProjectExtension();

        public virtual void OnProjectCreated(string path)
        {
        }
		
        public virtual bool CanImportData() { return true; }
        
        public virtual bool AskUserImportQuestions() { return false; }




    }
}
