/*
 * A project-tree node named "Files" whose property flags hide both its visibility and name
 * properties.
 */
using CaltaTec;

namespace NaviModel
{
    public class PipetrackerFilesFolder : ENMSelectable
    {
        public PipetrackerFilesFolder()
        {
            EModel.Name = "Files";
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible= false;
            pf.hasName= false;
        }


    }
}
