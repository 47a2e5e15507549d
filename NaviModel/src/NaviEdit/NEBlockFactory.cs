/*
 * Turns a NaviEditBlock into objects chosen by its blockType. Create builds the selectable model
 * object shown to the user, and CreateDbReader builds the reader for the block's database rows.
 */
using System.Runtime.CompilerServices;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.DTM;
using Alvetro.Utils;

using System.Data.SqlClient;

using NaviModel;

namespace NaviModel.NaviEdit
{
	internal static class NEBlockFactory
	{
		public static SelroNor.ESelectable Create(SelroNor.NaviEditBlock block, ProjectSettings.NaviEditSettings neSettings)
		{
			switch (block.blockType)
			{
			case SelroNor.NEDBAccess.blockTypes.BinGrid:
			{
				return new NaviModel.NaviEdit.PxFormats.NEBlockBinGrid(block, neSettings);
			}
			case SelroNor.NEDBAccess.blockTypes.SOUND_VEL:
			{
				return new NaviModel.NaviEdit.NEBlockSoundVelocityProfile(block, neSettings);
			}
			default:
			{
				// Block types without a class of their own fall back to a plain NEBlock, which is
				// built without the project settings.
				return new NaviModel.NEBlock(block);
			} // Default

			} // Switch

		}	// Create

		public static NaviModel.NaviEdit.PxFormats.INeDbReader CreateDbReader(SelroNor.NaviEditBlock block)
		{
			switch (block.blockType)
			{
				case SelroNor.NEDBAccess.blockTypes.BinGrid:
				{
					return new NaviModel.NaviEdit.PxFormats.NeDbBinGridReader(block, 0.0);
				} // Bin Grid

				default:
				{
					// Sound velocity blocks get their own display object in Create, but here they
					// get the null reader, as every type other than BinGrid does.
					return new NaviModel.NaviEdit.PxFormats.NeDbNullReader(block);
				} // Default

			} // Switch

		}	// CreateDbReader

	} // NEBlockFactory

} // Ns
