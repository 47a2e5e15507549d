/*
 * Draws a push button bound to a button project property and runs that property's command when
 * tapped. `id` selects the property through `PropertyManager`, and an unknown id yields a
 * `NullButton`. Painting is delegated to the static `drawButton`, which `EnumWidget`'s dropdown
 * design also uses. A tap plays the click animation, asks for confirmation when
 * `needsConfirmation` is set, and then executes the model.
 */
using System;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Touchpad
{
    class ButtonWidget : FixedSizeWidget
    {
        public string id;
        private bool needsConfirmation;
        private clickanim ca = new clickanim();
        public ButtonWidget()
        {
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);
            Bitmap icon = getButtonModel().Icon();
            drawButton(gw, r, pa, EModel.Name, true, icon, ca);
        }

        /// <summary>
        /// Paints panel, optional right-hand icon and centered text. `ca` may be null when there is
        /// no click animation, and a disabled button is drawn with both colors at alpha 100. With
        /// caph 10 the icon is 20 wide with a 10 margin on the right, and the text area, already
        /// inset by 10, is shrunk by another 30 to stay clear of the icon.
        /// </summary>
        public static void drawButton(GraphicsWrapper gw, ERectangle r, PaintArgs pa, string text, bool enabled, Bitmap bm, clickanim ca)
        {
            Color fgColor = pa.skin.buttonColor;
            Color borderColor = pa.skin.buttonBorderColor;
            if (ca != null)
                fgColor = ca.getClickedColor(pa.skin.buttonClicked, fgColor);
            if (!enabled)
            {
                fgColor = fgColor.WithAlpha(100);
                borderColor = borderColor.WithAlpha(100);
            }
            pa.drawPanel(gw, r, fgColor, borderColor);
            ERectangle textRect = r.deflate(pa.caph, 0);
            if (bm != null)
            {
                double iconWidth = Math.Round(pa.caph * 2);
                ERectangle iconRect = r.SplitHorizontal(-1, iconWidth, 1.0 * pa.caph)[1];
                // The enabled flag is passed on, so the icon is dimmed together with the panel.
                new bmcell(bm, iconWidth).paint(gw, pa, iconRect, enabled);
                textRect = textRect.deflate(iconWidth + pa.caph, 0);
            }
            textcell tc = new textcell(1);
            tc.addline(text, pa.font1);
            tc.paint(gw, pa, textRect, enabled);
        }

        private IProjectButton getButtonModel()
        {
            IProjectButton ib = PropertyManager.getProperty(id) as IProjectButton;
            if (ib != null)
                return ib;
            return new NullButton();
        }

        /// <summary>
        /// The animation runs even if the confirmation is declined; the command runs only after the
        /// user confirms, or at once when no confirmation is configured.
        /// </summary>
        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            ca.onClick();
            if (!getConfirmFromUser(needsConfirmation, () => "Are you sure?"))
                return;
            base.onLeftMouseDown(e);
            getButtonModel().execute();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Command", getText, onSelectButtonProperty, "");
            dgc.addBool("Confirmation", "needsConfirmation", "If the user should confirm execution of the command.");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // This widget stores its property id under "Command", unlike `BoolWidget`, which uses
            // "id".
            ser.SerializeString(ref id, "Command", "");
            ser.SerializeBool(ref needsConfirmation, "UserConfirmation", false);
        }

        private string getText()
        {
            return id;
        }

        /// <summary>
        /// Only button properties are offered. On a successful pick, the widget takes the
        /// property's name as its label.
        /// </summary>
        private void onSelectButtonProperty()
        {
            ProjectPropertyInfo info = PropertyManager.getProjectPropertyFromUser(new string[] { "Button" });
            if (info == null)
                return;
            id = info.id;
            EModel.Name = info.name;
        }

        public override string type()
        {
            return "Button";
        }

        public override IProjectProperty getModel()
        {
            return getButtonModel();
        }
    }
}
