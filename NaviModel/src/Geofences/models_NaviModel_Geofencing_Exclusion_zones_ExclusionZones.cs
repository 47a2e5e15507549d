/*
 * Converts a loaded exclusion-zone attribute into an exclusion zone object. When the attribute is
 * deserialized, it queues a timer task on the data model that holds the attribute by weak
 * reference. When the task runs, it adds a zone to the exclusion zones manager under the geofences
 * manager and then strips the attribute from its host. Two parameterless ExclusionZone subclasses
 * are also declared here.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.MGeodesy;
using Models3D;
using NaviModel.Live_Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using PhotogrammetryUtils;
using IxbeLia.Dto;
using System;
using System.Windows.Forms;

namespace NaviModel.Geofences
{
	public class NogoZone : ECAttribute
	{
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		public override string GetMenuName()
		{
			return s_GetMenuName();
		}
        public static string s_GetTypeName()
        {
            // Three type names joined by '|' form the single type-name string.
            return "DIGITIZEDLINE_NOGOZONE|E3DLINK_NOGOZONE|LiveDistanceBetweenTwoObjects_NOGOZONE";
        }
        public static string s_GetMenuName()
        {
            return "Exclusion Zone";
        }
        public NogoZone() : base() { }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Conversion is scheduled only when loading, not saving, and it is deferred to a timer
            // task rather than done inside Serialize.
            if (ser.IsLoading())
            {
                GlobalSingleton.DataModel.addTimerTask(CreateExclusionZoneFromAttribute.onCreateExclusionZoneFromAttribute(this));
            }
        }
        public class CreateExclusionZoneFromAttribute : TimerTask
        {
			/// <summary>
			/// A weak reference means a queued task does not keep the attribute alive; if the
			/// attribute is collected first, Att returns null.
			/// </summary>
			WeakReference<ECAttribute> _att = new WeakReference<ECAttribute>(null);
			public ECAttribute Att 
			{ 
				get {
					ECAttribute att;
					if (_att.TryGetTarget(out att))
					{
						return att;
					}
					else return null;
				}
				set { _att.SetTarget(value); } 
			} 
            public static CreateExclusionZoneFromAttribute onCreateExclusionZoneFromAttribute(ECAttribute att)
            {
                CreateExclusionZoneFromAttribute task = new CreateExclusionZoneFromAttribute() { Att = att };
                return task;
            }
            public override void execute()
            {
                // A collected or never-set attribute makes the task a no-op.
                if (Att == null) return;

                // LiveDistanceProviderGen2 hosts get the specialized zone; any other host is
                // wrapped in a plain ExclusionZone.
                if (Att.host is NaviModel.Live_Data.LiveDistanceProviderGen2)
                {
                    GlobalSingleton.DataModel.GetManager<GeofencesManager>(true).GetChild<ExclusionZonesManager>(true).AddChild(new LiveDistanceBetweenTwoObjectsExclusionZone(Att.host as NaviModel.Live_Data.LiveDistanceProviderGen2));
                    // remove the attribute. Since we converted it to LiveDistanceBetweenTwoObjectsExclusionZone
                }
                else
                {
                    GlobalSingleton.DataModel.GetManager<GeofencesManager>(true).GetChild<ExclusionZonesManager>(true).AddChild(new ExclusionZone(Att.host));
                    // remove the attribute. Since we converted it to ExclusionZone.
                }
                // Removal runs after either branch, so the host keeps the new zone but loses this
                // attribute.
                Att.host.RemoveAttribute(Att.UniqueAttributeId);
            }
        }
    }
	
    public class ExclusionZoneLine : ExclusionZone
    {

		public ExclusionZoneLine() : base() { }
    }
    public class ExclusionZoneWaypoint : ExclusionZone
    {
		public ExclusionZoneWaypoint() : base() { }
    }
}
