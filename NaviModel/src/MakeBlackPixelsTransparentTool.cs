/*
 * Makes opaque pure-black pixels of the selected image fully transparent, as a ManipTool step
 * whose loading, saving and error handling come from the base class.
 */
namespace NaviModel
{
    class MakeBlackPixelsTransparentTool : ManipTool
    {
        public MakeBlackPixelsTransparentTool(NMGeoTif gt) : base(gt)
        {
        }

        public override void run()
        {
            execute();
        }

        /// <summary>
        /// Reads each pixel from the source and writes only matched pixels into the destination
        /// copy, so every other pixel keeps the value copied from the source.
        /// </summary>
        protected override void fire(System.Drawing.Bitmap bms, System.Drawing.Bitmap bmd)
        {
            int width = bmd.Width;
            int height = bmd.Height;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    System.Drawing.Color cc = bms.GetPixel(i, j);
                    // Only fully opaque pure black matches, so partly transparent black is left
                    // alone. The RGB stays zero and only alpha drops to 0.
                    if (cc.R==0 && cc.G==0 && cc.B==0 && cc.A==255)
                    {
                        cc = System.Drawing.Color.FromArgb(0, cc.R, cc.G, cc.B);
                        bmd.SetPixel(i, j, cc);
                    }
                }
            }
        }
    }
}
