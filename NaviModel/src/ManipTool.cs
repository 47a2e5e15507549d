/*
 * Runs one in-place image edit on the NMGeoTif's selected file. It loads the image, lets a
 * subclass's fire rewrite a copy, and saves that copy under a new unique name. It then repoints
 * the selection at the new file, saves the world file and refreshes the view.
 */
using System;
using System.Drawing;

namespace NaviModel
{
    class ManipTool
    {
        public NMGeoTif gt;
        public ManipTool(NMGeoTif gt)
        {
            this.gt = gt;
        }

        public virtual void run()
        {
            execute();
        }

        protected void execute()
        {

            try
            {
         

                string fn = gt.selFileInfo.filepath;
                Bitmap bms = new Bitmap(fn);
                // The copy lets fire read unchanged source pixels while writing results into the
                // destination.
                Bitmap bmd = new Bitmap(bms);

                fire(bms, bmd);

                string fn2 = Alvetro.Utils.EUtil.getUniqueFilename(fn);
                bms.Dispose();
                bmd.Save(fn2);
                bmd.Dispose();

                // This runs after the save, so onSaveWorldFile and update see the new file, while
                // the original file stays on disk.
                gt.selFileInfo.filepath = fn2;
                gt.onSaveWorldFile();
                gt.update();
            }
            catch (Exception e)
            {
                Alvetro.Utils.EMessageBox.ShowError("Couldn't perform operation\n\n" + e.Message, "Make black pixels transparent");
                return;
            }

         

        }

        /// <summary>
        /// Subclasses must override this. The base version throws, and execute's catch shows that
        /// as an error box.
        /// </summary>
        protected virtual void fire(Bitmap bms, Bitmap bmd)
        {
            throw new NotImplementedException();
        }
    }
}
