/*
 * Connects a palette choice made in a property grid to the color lists used for drawing.
 * PaletteBridge keeps a name, an invert flag and a color count in a Palette model and serializes
 * them. It rebuilds its color array lazily whenever a hash of those three fields changes.
 * PaletteBridgeColorHost wraps a bridge for a range control, caching vector colors keyed on the
 * bridge hash and adding a fade flag taken from a callback.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.dynamicGridContent;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public class PaletteBridgeColorHost : PaletteRangeControl.IColorHost
    {
        PaletteBridge pb;
        List<EVector3D> colors;
        Func<bool> fadefunc;
        int hash = 5689653;

        public PaletteBridgeColorHost(PaletteBridge pb, Func<bool>? fadefunc = null)
        {
            // Without a callback, fade always reports true.
            if (fadefunc == null) fadefunc = new Func<bool>(() => { return true; });
            this.pb = pb;
            this.fadefunc = fadefunc;
        }

        public List<EVector3D> getColors()
        {
            update();
            return colors;
        }

        void update()
        {
            int th = pb.getHash();
            // The conversion to vectors reruns only when the bridge's settings hash changes.
            if (th == hash) return;
            hash = th;
            colors = pb.getColors().Select(k => new EVector3D(k)).ToList();
        }

        public int getHash()
        {
            Hash h = new();
            h.add(pb.getHash());
            // The fade result is part of this hash, so toggling it signals a change even though
            // the cached colors stay the same.
            h.add(fadefunc());
            return h.val;
        }

        public bool fade()
        {
            return fadefunc();
        }
    }
    public class PaletteBridge : IPropertyHost, ESerializable
    {
        public int[] colors;

        public virtual Palette EModel { get; set; }

        /// <summary>
        /// Hash for which colors was last built; getColors rebuilds whenever the current hash
        /// differs.
        /// </summary>
        public int dirtyhash = 12345;

        public PaletteBridge()
        {
            EModel = new Palette()
            {
                Id = Guid.NewGuid(),
                RevisionNumber = 0,
                Name = "Shire",
                invert = false,
                numColors = 0
            };

        }

        public PaletteBridge(string palette, bool inverted)
        {
            EModel = new Palette()
            {
                Id= Guid.NewGuid(),
                RevisionNumber= 0,
                Name = palette, 
                invert = inverted,
                numColors = 0,
            };
        }

        private class PaletteAdapter : IPalette
        {
            private int[] colors;

            public PaletteAdapter(int[] colors)
            {
                this.colors = colors;
            }

            public int[] getColors()
            {
                return colors;
            }

            public int getNumColors()
            {
                return colors.Length;
            }
        }

        /// <summary>
        /// Each call wraps the current color array, which is refreshed first if the settings
        /// changed.
        /// </summary>
        public IPalette getPalette()
        {
            return new PaletteAdapter(getColors());
        }

        public int getHash()
        {
            Hash h = new ();
            h.add(EModel.Name);
            h.add(EModel.invert);
            h.add(EModel.numColors);
            return h.val;
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addTextButton("Palette",()=> EModel.Name, onPaletteClick,"Choose palette");
            // Zero keeps the palette's own number of entries; a positive value resamples it in
            // getColors.
            dgc.addInt("Number of colors", EModel, nameof(EModel.numColors),"", 1, "0 to keep original number of points in the palette");
            dgc.addBool("Invert", EModel, nameof(EModel.invert),"");
        }

        public void Serialize(ESerializer ser)
        {
            // Missing values load as the defaults given last: the default name, not inverted and
            // zero colors.
            ser.SerializeString(
                () => EModel.Name,
                n =>
                {
                    EModel.Name = n;
                    return;
                },
                nameof(EModel.Name), "Shire");

            ser.SerializeBool(
            ()=>EModel.invert,
            n=>EModel.invert=n,
            "Invert", false);

            ser.SerializeInt(
                () => EModel.numColors,
                n => EModel.numColors = n,
                "NumColors",0);
        }
        public int[] getColors()
        {
            int h = getHash();
            // Worked case: with a name set, numColors 5 and invert true, the source colors are
            // interpolated to 5 entries and then reversed. The result stays cached until any of
            // the three fields changes.
            if (h != dirtyhash)
            {
                dirtyhash = h;
                int[] temp = findPaletteColors(EModel.Name);

                if (EModel.numColors > 0)
                {
                    temp = EPaletteUtils.InterpolateToNumberOfColors(temp, EModel.numColors);
                }

                if (EModel.invert)
                    temp = Enumerable.Reverse(temp).ToArray();

                colors = temp;
            }
            return colors;
        }

        static int[] findPaletteColors(string name)
        {
            try
            {
                // A null at any step of the lookup, or any exception, falls back to a fixed
                // two-entry array.
                var palette = GlobalSingleton.DataModel.getPalette(name)?.m_Palette?.GetOrgColors();
                if (palette!=null)
                {
                    return palette; 
                }
            }
            catch (Exception)
            { }
            int[] cols2 = new int[] { 0x808080, 0x808080 };
            return cols2;
        }

        void onPaletteClick()
        {
            PickPalette(GlobalSingleton.DataModel.GetSelectedItem());
        }

        public void PickPalette(ENMSelectable owner)
        {
            PaletteUtil.PickPalette(owner.GetLabel(), name => setPalette(name, owner));
        }

        void setPalette(string name,ENMSelectable owner)
        {
            this.EModel.Name = name;
            int id = -1;
            // The new name changes getHash, so the next getColors rebuilds; the owner is told that
            // a property changed, with an id of -1.
            owner.OnPropertyChanged(ref id);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "Q453789";
        }
    }
}
