/*
 * Loads a block's bin grid definitions from the NaviEdit database. The block constructor first
 * reads the units tables through NeBinGridDefinitionUnits. It then queries the BinGrid table for
 * the rows with the block's ID and turns each row into an NeBinGridDef. Everything is fixed at
 * construction, and the properties hand out the stored objects. A failed read gives an empty list,
 * not an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelroNor;

namespace NaviModel.NaviEdit.PxFormats
{
    public class NeBinGridDefinition
    {
        // Units of measure
        NeBinGridDefinitionUnits units = new NeBinGridDefinitionUnits();

        // Assume IJ has been completed.
        List<NeBinGridDef> defList = new List<NeBinGridDef>();

        // Default ctor
        public NeBinGridDefinition()
            : base()
        {
            ;
        } // Default

        /// <summary>
        /// Both reads use the block's db.SqlConnectionHandler, units first and definitions second,
        /// so the block needs its database attached.
        /// </summary>
        public NeBinGridDefinition(NaviEditBlock block)
            : base()
        {
            // Generate List of Definitions (assume IJ method)
            units = new NeBinGridDefinitionUnits(block);
            defList = GenerateBinGridDefinitions(block);

        } // Ctor

        // Define properties to access data
        public NeBinGridDefinitionUnits Units
        {
            get
            {
                return units;
            } // Get
        } // Units

        public List<NeBinGridDef> BinGridList
        {
            get
            {
                // The list itself is returned, not a copy, so a caller that adds or removes
                // definitions changes this object's state.
                return defList;
            } // Get
        } // BiGridDefList

        // Generate bin grid list
        List<NeBinGridDef> GenerateBinGridDefinitions(NaviEditBlock block)
        {
            // Block ID.
            int id = ((NaviEditEntry)block).ID;

            // Generate a dictionary of units from the database.
            List<NeBinGridDef> defList = new List<NeBinGridDef>();

            // Build and execute the command for the block.
            SqlCommand dbCom;

            SqlDataReader reader;
            // GetDBData hands back the reader through the out parameter and returns the command,
            // and the finally block below disposes both.
            dbCom = NEDBAccess.GetDBData(((NaviEditEntry)block).db.SqlConnectionHandler, out reader, "SELECT * FROM BinGrid WHERE BlockID=" + id);

            try
            {
                // Arguments
                Object[] valArray = new Object[13];

                // Loop through and grab units
                while (reader.Read())
                {
                    // Fields are taken by position from columns 1 to 12, and column 0 is skipped,
                    // so any change in the table's column order shifts every field.
                    reader.GetValues(valArray);

                    NeBinGridDef def = new NeBinGridDef();

                    def.Number = (short)valArray.GetValue(1);
                    def.OriginI = (double)valArray.GetValue(2);
                    def.OriginJ = (double)valArray.GetValue(3);
                    def.OriginEasting = (double)valArray.GetValue(4);
                    def.OriginNorthing = (double)valArray.GetValue(5);
                    def.BinScale = (double)valArray.GetValue(6);
                    def.WidthI = (double)valArray.GetValue(7);
                    def.WidthJ = (double)valArray.GetValue(8);
                    def.MapBearingJ = (double)valArray.GetValue(9);
                    def.NodeIncI = (double)valArray.GetValue(10);
                    def.NodeIncJ = (double)valArray.GetValue(11);
					def.Method = (int)valArray.GetValue(12);

                    defList.Add(def);

                } // While.

            }
            catch (Exception)
            {
                // Any exception in the loop discards the rows already read, so a failed read looks
                // the same as a block with no bin grids.
                defList.Clear();
            }
            finally
            {
                // Clean Up
                if (reader != null)
                    reader.Dispose();

                if (dbCom != null)
                    dbCom.Dispose();
            } // Finally

            return defList;

        } // GenerateBinGridDefinitions

    } // NeBinGridDefinition

    // Structure for storing the def information.
	public class NeBinGridDef
	{
		public int Number { get; set; }
		public double OriginI { get; set; }
		public double OriginJ { get; set; }
		public double OriginEasting { get; set; }
		public double OriginNorthing { get; set; }
		public double BinScale { get; set; }
		public double WidthI { get; set; }
		public double WidthJ { get; set; }
		public double MapBearingJ { get; set; }
		/// <summary>
		/// IJ2EN multiplies (I − OriginI) by NodeIncI × WidthI. For example, I 15, OriginI 10,
		/// NodeIncI 1 and WidthI 2 give an offset of 10 along I, which is negated when Method is
		/// 1049. The result is then rotated by MapBearingJ, which is kept in radians.
		/// </summary>
		public double NodeIncI { get; set; }
		public double NodeIncJ { get; set; }
		public int Method { get; set; }

        // Default ctor
        public NeBinGridDef()
            : base()
        {
            ;
        } // Default

	} // NeBinGridDef

} // Ns
