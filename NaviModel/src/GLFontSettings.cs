/*
 * Opens a non-modal form that edits the GL font of the current map view. Settings copies the font,
 * outline, cap height and gamma flag from that view, and on any change it applies all four through
 * setup and flags every view for redraw.
 */
using SelroNor;

namespace NaviModel
{
	class GLFontSettings
	{
	   public static void s_onGlfont()
		{
			AutoForm af=new AutoForm(new Settings(), "GL font", 300);
			af.Show(GlobalSingleton.MF, true);
		}


		class Settings: AutoForm.Host
		{
			string font="Arial";
			int outline;
			int caph=10;
			bool gammafix;
			public Settings()
			{
				font=GlobalSingleton.glp.m_glf.font;
				outline=GlobalSingleton.glp.m_glf.outline;
				caph=GlobalSingleton.glp.m_glf.caph;
				gammafix=GlobalSingleton.glp.m_glf.gammafix;
			}

			public void ExposeGui(AutoControl.Handler v)
			{
				v.Slider("Caph", ref caph, 5, 32);
				v.Slider("Outline", ref outline, 0, 16);
				v.Check("Gamma", ref gammafix);
				v.Radio<string>("Font", ref font, ["Arial", "Roboto", "Segoe UI"]);
				if (v.varsChanged()) {
					GlobalSingleton.glp.m_glf.setup(font, caph, outline, gammafix);
					GlobalSingleton.updateAllViews();
				}
			}
		}
	}
}
