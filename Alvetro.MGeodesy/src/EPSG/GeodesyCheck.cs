using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.EPSG.P1;
using System;
using System.Collections.Generic;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Container for check data loaded from test files.
    /// </summary>
    public class GeodesyCheck
    {
        public class Conversions
        {
            /// <summary>
            /// Add known object to this class based on its type
            /// </summary>
            /// <returns>True if the object could be identified and added, false otherwise</returns>
            public bool AddObject(object newObject)
            {
                UnitConversion unit = newObject as UnitConversion;
                if (unit != null)
                    UnitConversions.Add(unit);
                else {
                    ExamplePointConversion ec = newObject as ExamplePointConversion;
                    if (ec != null)
                        ExamplePointConversions.Add(ec);
                    else {
                        FileContents_Attributes fa = newObject as FileContents_Attributes;
                        if (fa != null)
                            FileContents_Attributes.Add(fa);
                        else
                            return false;
                    }
                }
                return true;
            }

            public List<FileContents_Attributes> FileContents_Attributes = new List<FileContents_Attributes>();
            public List<UnitConversion> UnitConversions = new List<UnitConversion>();
            public List<ExamplePointConversion> ExamplePointConversions = new List<ExamplePointConversion>();
            /// <summary>
            /// (PUBLIC) Get attribute value
            /// </summary>
            /// <param name="code">Attribute to be found</param>
            /// <param name="defaultValue">Value to be returned in case attribute is not found</param>
            /// <returns>attribute value if found or deafult otherwise</returns>
            public double GetAttributeValue(int code, double defaultValue = 0) {
                foreach (FileContents_Attributes fca in FileContents_Attributes) {
                    if (fca.Code == code) {
                        if (fca.Unit == null) {
                            return 0.0;
                        } else {
                            // The stored value is a string whose reading depends on its unit's
                            // EPSG format.
                            return EPSGGeodesy_Common.GetValueFromEPSGFormatString(fca.Unit, fca.Value);
                        }
                    }
                }
                return defaultValue;
            }
        }
    }
}
