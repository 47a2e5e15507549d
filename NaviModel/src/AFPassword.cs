/*
 * Shows an AutoForm titled "pw" whose nested host exposes one password field, edited in place
 * through a ref.
 */
using static NaviModel.DataModel;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using CaltaTec;
using Alvetro.Utils;
namespace NaviModel
{
	class AFPassword
	{
		class AA:Host
		{
			string aa = "123";
			public void ExposeGui(SelroNor.AutoControl.Handler v)
			{
				v.Password("Pasword", ref aa);
			}
		}

		public static void s_onafpw()
		{
			AA a=AutoForm.getFromUser<AA>("pw");
		}

	}
}
