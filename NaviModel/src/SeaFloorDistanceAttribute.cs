using System;
using Alvetro;
using Alvetro.Common.ESerializer;
using CaltaTec;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.MGeometry;

using PingsT = System.Collections.Generic.SortedDictionary< double, float >;

namespace NaviModel
{
    /// <summary>
    /// Represents a distance to the measured seafloor, and gives the option of drawing the clearance as a bar
    /// </summary>
    public class SeaFloorDistanceAttribute : ECAttribute 
    {
        /// <summary>
        /// The three offsets are stored in meters in the vessel's own frame. DrawGL converts them
        /// to centimeters and rotates them by the vessel attitude before use.
        /// </summary>
        protected double m_dUKCOffsetX_m;
        protected double m_dUKCOffsetY_m;
        protected double m_dUKCOffsetZ_m;
        protected bool m_bDrawUnderKeelClearance = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public SeaFloorDistanceAttribute()
            : base()
        {
            Name = s_GetMenuName();
        }

        #region Properties

        /// <summary>
        /// Property for the offset X, in meters
        /// </summary>
        public double UKCOffsetX
        {
            get
            {
                return m_dUKCOffsetX_m;
            }
            set
            {
                m_dUKCOffsetX_m = value;
            }
        }

        /// <summary>
        /// Property for the offset Y, in meters
        /// </summary>
        public double UKCOffsetY
        {
            get
            {
                return m_dUKCOffsetY_m;
            }
            set
            {
                m_dUKCOffsetY_m = value;
            }
        }

        /// <summary>
        /// Property for the offset Z, in meters
        /// </summary>
        public double UKCOffsetZ
        {
            get
            {
                return m_dUKCOffsetZ_m;
            }
            set
            {
                m_dUKCOffsetZ_m = value;
            }
        }

        /// <summary>
        /// Property for whether the clearance bar should be shown
        /// </summary>
        public bool UKCShown
        {
            get
            {
                return m_bDrawUnderKeelClearance;
            }
            set
            {
                m_bDrawUnderKeelClearance = value;
            }
        }

        #endregion // Properties...


        #region Drawing and properties 

        /// <summary>
        /// Draws the bar with the clearance
        /// </summary>
        /// <param name="Glp">OpenGL drawing parameters</param>
        public override void DrawGL( GLParameters Glp )
        {
            // The host is held by a weak reference. If it has been collected or is not an E3DLink,
            // nothing is drawn.
            if ( hostRef == null )
            {
                return;
            }
            if ( hostRef.TryGetTarget( out ENMSelectable host ) == false )
            {
                return;
            }

            if ( !( host is E3DLink link ) )
            {
                return;
            }

            if ( m_bDrawUnderKeelClearance )
            {
                EVector3D position = link.GetCenterPositionENZ_cm();
                EVector3D cameraOrigin = Glp.Camera.TargetENZ_cm;

                // Every PushMatrix is paired with the PopMatrix below. The pop also runs when no
                // survey is loaded, so the matrix stack stays balanced.
                eGl.PushMatrix();

                // Geometry is placed relative to the camera target rather than in absolute
                // coordinates, which keeps the values sent to OpenGL small.
                eGl.glTranslate( position - cameraOrigin );

                BaseSurvey survey = GlobalSingleton.DataModel.GetSurvey();
                if ( survey != null )
                {
                    // Offset from the offset value
                    EVector3D lBarRefCenter_m = new EVector3D( m_dUKCOffsetX_m * 100.0, m_dUKCOffsetY_m * 100.0, m_dUKCOffsetZ_m * 100.0 );  // Specified in meters, convert to centimeters
                    // The order of rotation matters. The code applies heading about Z first, then
                    // roll about Y, then pitch about X. Swapping the order gives a different bar
                    // position whenever more than one angle is nonzero.
                    ECoordSystem3D coordSys = new ECoordSystem3D();
                    coordSys.RotateZ( link.Gyro );
                    coordSys.RotateY( link.Roll );
                    coordSys.RotateX( link.Pitch );

                    // Offset of the bar, in geographic coordinate system
                    lBarRefCenter_m = coordSys.TransformC2P( lBarRefCenter_m );

                    // The center of the bar in geographic coordinates
                    EVector3D clearanceBarCenter_cm = position + lBarRefCenter_m;

                    // The matrix is already translated to the vessel position, so each vertex
                    // below subtracts this point to stay in that local frame.
                    double x0 = position.x, y0 = position.y, z0 = position.z;

                    // Get the seafloor
                    double seaFloorZ_cm = survey.GetFastZ( clearanceBarCenter_cm.x, clearanceBarCenter_cm.y );
                    // GetFastZ returns int.MinValue where there is no seafloor under the point. In
                    // that case neither the bar nor the label is drawn.
                    if ( seaFloorZ_cm != int.MinValue )
                    {
                        EVector3D seaFloorPoint_cm = new EVector3D( clearanceBarCenter_cm.x, clearanceBarCenter_cm.y, seaFloorZ_cm );
                        // This value is signed. It is negative when the seafloor lies below the
                        // bar point, so 1250 cm below gives dz of -1250 and a label of -12.50 m.
                        double dz_cm = seaFloorPoint_cm.z - clearanceBarCenter_cm.z;
                        // Draw the bar
                        eGl.glColor( (byte)255, (byte)255, (byte)255 );
                        double t_m = dz_cm * 0.01;
                        eGl.BeginLines();
                        eGl.glVertex( clearanceBarCenter_cm.x - x0, clearanceBarCenter_cm.y - y0, clearanceBarCenter_cm.z - z0 );
                        eGl.glVertex( seaFloorPoint_cm.x - x0, seaFloorPoint_cm.y - y0, seaFloorPoint_cm.z - z0 );
                        eGl.End();

                        // Text
                        if ( Glp.Camera.ScreenSize_px( Math.Abs( dz_cm ), position ) > 25.0 )
                        {
                            EVector3D interpPoint = ( seaFloorPoint_cm + clearanceBarCenter_cm ) * 0.5;
                            // This translation adds to the earlier one toward the vessel position,
                            // which is why the midpoint is also taken relative to x0, y0, z0.
                            eGl.glTranslate( interpPoint.x - x0, interpPoint.y - y0, interpPoint.z - z0 );
                            Glp.DrawString( GlobalUnitScheme.GetZValueText( t_m, 2, true, true ), 0, 1 );
                        }
                    }

                }
                eGl.PopMatrix();
            }
        }

        /// <summary>
        /// Gets the dynamic grid information for an SelroNor dynamic grid
        /// </summary>
        /// <param name="dgc">Grid content to fill</param>
        public override void GetDynamicGrid( dynamicGridContent dgc )
        {
            // The category is added before the base entries, so the base settings are listed under
            // this attribute's name.
            dgc.addCategory( Name );
            base.GetDynamicGrid( dgc );

            // The second argument names the backing field. It must match the field name exactly,
            // or the grid cannot read or write the value.
            dgc.addBool( "Show", "m_bDrawUnderKeelClearance", " " );
            dgc.addDoubleWithXYUnit( "Offset X", "m_dUKCOffsetX_m", 1.0, "Offset in the X direction, relative to the reference point" );
            dgc.addDoubleWithXYUnit( "Offset Y", "m_dUKCOffsetY_m", 1.0, "Offset in the Y direction, relative to the reference point" );
            dgc.addDoubleWithZUnit( "Offset Z", "m_dUKCOffsetZ_m", 1.0, "Offset in the Z direction, relative to the reference point" );
        }

        #endregion Dynamic grid

        #region (De-)serialization

        /// <summary>
        /// Serialization logic
        /// </summary>
        /// <param name="ser"></param>
        public override void Serialize( ESerializer ser )
        {
            base.Serialize( ser );

            // These keys are stored in saved files, so renaming a key drops the saved value on
            // load. The last argument is the value used when a key is absent.
            ser.SerializeDouble( ref m_dUKCOffsetX_m, "UKCX", 0.0 );
            ser.SerializeDouble( ref m_dUKCOffsetY_m, "UKCY", 0.0 );
            ser.SerializeDouble( ref m_dUKCOffsetZ_m, "UKCZ", 0.0 );

            ser.SerializeBool( ref m_bDrawUnderKeelClearance, "UKCSHOWN", false );
        }

        #endregion // (De-)Serialization


        #region Statics

        /// <summary>
        /// Gets the type name, for serialization
        /// </summary>
        /// <returns></returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        /// <summary>
        /// Gets the static type name, for serialization
        /// </summary>
        /// <returns></returns>
        public static string s_GetTypeName()
        {
            // This string identifies the type in saved files and must stay unchanged for existing
            // files to load.
            return "SEAFLOORDISTANCEATTRIBUTE";
        }
        /// <summary>
        /// Gets the menu entry for instantiating a new object of this type
        /// </summary>
        /// <returns></returns>
        public override string GetMenuName()
        {
            return s_GetMenuName();
        }

        /// <summary>
        /// Gets the static menu name
        /// </summary>
        /// <returns></returns>
        public static string s_GetMenuName()
        {
            return "Seafloor distance";
        }
        #endregion
    }
}
