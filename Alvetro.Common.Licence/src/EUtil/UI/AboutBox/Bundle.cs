/*
 * Lists bundles; every member except None carries a Description attribute from
 * System.ComponentModel holding its display name.
 */
using System.ComponentModel;

namespace Alvetro.Common.Licence.EUtil.UI.AboutBox
{
	public enum Bundle
	{
		/// <summary>
		/// None has no Description, so any lookup of that attribute finds nothing for it.
		/// </summary>
		None,

		[Description ("NaviSuite Kuda Pro")]
		KudaPro,

		[Description ("NaviSuite Kuda Core")]
		KudaCore,

		[Description ("NaviSuite Nardoa")]
		Nardoa,

		[Description ("NaviSuite Mobula")]
		Mobula,

		[Description ("NaviSuite Mobula Core")]
		MobulaCore,

		[Description ("NaviSuite Mobula Sonar")]
		MobulaSonar,

		[Description ("NaviSuite Mobula Pro")]
		MobulaPro,

		[Description ("NaviSuite Uca")]
		Uca
	}
}
