/*
 * Draws a toggle button bound to a bool project property and flips that property when tapped. `id`
 * selects the property through `PropertyManager`, and every method gets the model again through
 * `getBoolModel`, so the widget always reflects the current property. The model is a `NullBool`
 * when `id` does not resolve. Painting lays out an on/off indicator on the left, an optional icon
 * on the right and the name in the middle. A tap plays the click animation, asks for confirmation
 * when `needsConfirmation` is set, and then toggles the model.
 */
using System;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Drawing;

namespace NaviModel.Touchpad
{
    class BoolWidget : FixedSizeWidget
    {
        public string id;
        private bool needsConfirmation;
        private clickanim ca = new clickanim();
        public BoolWidget()
        {
        }

        /// <summary>
        /// The indicator column and the icon column each have their own width, and the name text is
        /// inset by the larger of the two. With caph 10: indicatorWidth 4 and part1 10+4+10=24.
        /// With an icon, iconWidth 20 and part2 10+20+10=40, so sides=40. The text then stays clear
        /// of both columns.
        /// </summary>
        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            var b = getBoolModel();
            Bitmap icon = b.Icon();
            bool onOff = b.isChecked();
            Color fgColor = onOff ? pa.skin.boolOnBackColor : pa.skin.buttonColor;
            Color borderColor = pa.skin.buttonBorderColor;
            // The click animation overrides the on/off color for a few paints after a tap.
            fgColor = ca.getClickedColor(pa.skin.buttonClicked, fgColor);
            // Registers the whole rectangle as the hit area for this widget.
            pa.addRect(this, r, 0);
            pa.drawPanel(gw, r, fgColor, borderColor);
            double indicatorWidth = Math.Round(0.4 * pa.caph);
            double iconWidth = Math.Round(pa.caph * 2);
            double part1 = 0
                + 1.0 * pa.caph /* margin */
                + indicatorWidth
                + 1.0 * pa.caph; /* margin */

            double part2 = 0;
            part2 += 1.0 * pa.caph; /* margin */
            if (icon != null)
            {
                part2 += iconWidth;
                part2 += 1.0 * pa.caph; /* margin */
            }
            double sides = Math.Max(part1, part2);
            // Takes the middle piece of the split: a one-caph left margin, then a slot exactly
            // indicatorWidth wide.
            ERectangle indrect = r.SplitHorizontal(1.0 * pa.caph, indicatorWidth, -1)[1];
            Color indicatorColor = onOff ? pa.skin.green : pa.skin.off;
            new indicatorcell(indicatorWidth, 2, indicatorColor).paint(gw, pa, indrect, true);
            textcell tc = new textcell(1);
            tc.addline(EModel.Name, pa.font1);
            tc.paint(gw, pa, r.deflate(sides, 0), true);

            if (icon != null)
            {
                // Mirrors the indicator layout on the right: the icon slot is followed by a
                // one-caph right margin.
                ERectangle iconRect = r.SplitHorizontal(-1, iconWidth, 1.0 * pa.caph)[1];
                new bmcell(icon, iconWidth).paint(gw, pa, iconRect, true);
            }
        }

        public override int getPaintHash(ERectangle r, PaintArgs pa)
        {
            int h = base.getPaintHash(r, pa);
            var b = getBoolModel();
            // `*` binds tighter than `^`, so the base hash is scaled first and the checked state
            // is mixed in last. Toggling therefore changes the hash, even when nothing else
            // changed.
            return h * 397 ^ b.isChecked().GetHashCode();
        }

        /// <summary>
        /// Falls back to a `NullBool` when the id is unknown or names a property of another type,
        /// so callers never test for null.
        /// </summary>
        private IProjectBool getBoolModel()
        {
            var v = PropertyManager.getProperty(id);
            IProjectBool ib = v as IProjectBool;
            if (ib != null)
                return ib;
            return new NullBool();
        }

        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            // The animation starts before the confirmation prompt, so the tap gives feedback even
            // if the user then cancels.
            ca.onClick();
            if (!getConfirmFromUser(needsConfirmation, getConfirmationMessage))
                return;
            base.onLeftMouseDown(e);
            // An empty or whitespace id means no property was ever chosen; the user gets an error
            // titled with the widget name instead of a silent no-op.
            if (string.IsNullOrWhiteSpace(id))
            {
                EMessageBox.ShowError("No command", EModel.Name);
                return;
            }
            var b = getBoolModel();
            b.toggle();
        }

        /// <summary>
        /// Passed as a method rather than as a string, so the prompt matches the state at the
        /// moment of asking: "Enable?" while unchecked, "Disable?" while checked.
        /// </summary>
        private string getConfirmationMessage()
        {
            var b = getBoolModel();
            if (!b.isChecked())
                return "Enable?";
            return "Disable?";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Bool ID", getText, onSelectBoolProperty, "");
            // The second argument is the field name as a string, so it must keep matching
            // `needsConfirmation`.
            dgc.addBool("Confirmation", "needsConfirmation", "If the user should confirm execution of the command.");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The stored keys are "id" and "UserConfirmation"; changing either breaks loading of
            // saved panels.
            ser.SerializeString(ref id, "id", "");
            ser.SerializeBool(ref needsConfirmation, "UserConfirmation", false);
        }

        private string getText()
        {
            return id;
        }

        /// <summary>
        /// Only bool properties are offered. A cancelled pick returns null and leaves the id and
        /// name unchanged; otherwise the widget adopts the property's name.
        /// </summary>
        private void onSelectBoolProperty()
        {
            ProjectPropertyInfo info = PropertyManager.getProjectPropertyFromUser(new string[] { "Bool" });
            if (info == null)
                return;
            id = info.id;
            EModel.Name = info.name;
        }

        public override string type()
        {
            return "Bool";
        }

        public override IProjectProperty getModel()
        {
            return getBoolModel();
        }
    }
}
