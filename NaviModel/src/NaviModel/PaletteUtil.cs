using System;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>Lets the user pick one of the project's palettes (the palettes folder) by name.</summary>
    public static class PaletteUtil
    {
        /// <summary>onPicked gets the chosen palette's name; nothing happens when the user cancels.</summary>
        public static void PickPalette(string caption, Action<string> onPicked)
        {
            var names = GlobalSingleton.DataModel.getPalettes().Select(p => p.GetLabel()).ToList();
            int id = EUtil.GetUserValue<string>("Select palette", caption, names);
            if (id >= 0)
                onPicked(names[id]);
        }
    }
}
