/*
 * Colours terrain cells by the track line each position belongs to, giving each track line its own
 * colour. The callback displayer calls getColor for each cell. Colours are assigned the first time
 * a line is seen and then cached per line for all later cells.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel
{
    class NMColorMode_track : NMColorMode
    {
        private ColMode_CallbackDisplayer displayer;
        public ColorModeTrack EModel
        {
            get { return (ColorModeTrack)base.EModel; }
            set { base.EModel = value; }
        }
        new public static string s_GetTypeName() { return "COLORMODE_TRACK"; }
        public override string GetTypeName() { return s_GetTypeName(); }
        ConcurrentDictionary<TrackLine,Color> vColors = new ConcurrentDictionary<TrackLine,Color>();
        public NMColorMode_track()
        {
            EModel = new ColorModeTrack();
            EModel.Id = base.EModel.Id;
            EModel.RevisionNumber = base.EModel.RevisionNumber;
            EModel.Name ="TrackLine";
            displayer = new ColMode_CallbackDisplayer(new ColMode_CallbackDisplayer.colorMethod(getColor));
        }
        /// <summary>
        /// Finds the line through the data model's getTimeForPosition, using only its out
        /// parameter. A new line gets a colour from getRandomColorList, which is handed the colours
        /// already assigned. If two calls race, TryAdd keeps whichever colour is stored first, and
        /// the lookup below returns that stored colour. Cells with no line are grey 0x7F7F7F.
        /// </summary>
        private EVector3D getColor(long e, long n, int z, ref double colorvalue)
        {
            EVector3D position = new EVector3D(e, n, z);
            TrackLine getStaticLine;
            GlobalSingleton.DataModel.getTimeForPosition(position, out getStaticLine);
            if (getStaticLine != null)
            {
                if (!vColors.ContainsKey(getStaticLine))
                {

                    List<Color> tempList = EUtil.getRandomColorList(1, vColors.Select(x => x.Value).ToList());
                    vColors.TryAdd(getStaticLine, tempList.First());
                }

                return new EVector3D(vColors[getStaticLine].ToArgb());
            }
            else
            {
                return new EVector3D(0x7F7F7F);
            }

        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        override protected string getDefaultPaletteName()
        {
            return "Shire";
        }

    }


}
