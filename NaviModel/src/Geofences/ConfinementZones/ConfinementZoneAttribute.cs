/*
 * An attribute that carries a confined vessel reference and, once deserialized, turns into a real
 * confinement zone. When Serialize runs while loading, it reads the vessel reference and then
 * queues a CreateConfinementZoneFromAttribute timer task pointing back at the attribute. When that
 * task executes, it builds a ConfinementZoneWaypoint if the host is an E3DLink, or a
 * ConfinementZoneShapes otherwise. It copies the vessel across, adds the zone under the geofences
 * manager's confinement zones child and removes the attribute from its host. The reference must be
 * read before the task runs, so the vessel is available to copy.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using NaviModel.Geofences;
using System;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;

namespace NaviModel.GeoFences.ConfinementZones
{
    public class ConfinementZoneAttribute : ECAttribute
    {
        protected NMReference<Vessel> _vesselRef = new NMReference<Vessel>();

        public ConfinementZoneAttribute()
        {
        }

        public Vessel ConfinedVessel
        {
            get => _vesselRef.Target;
            set => _vesselRef.Target = value;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override string GetMenuName()
        {
            return "";
        }

        public static string s_GetTypeName()
        {
            // The returned string holds two names joined by a '|' character.
            return "ConfinementZoneForWaypoint|ConfinementZoneForShapes";
        }

        public class CreateConfinementZoneFromAttribute : TimerTask
        {
            /// <summary>
            /// Held weakly so a queued task does not keep the attribute alive; if the attribute is
            /// collected before execute runs, Att reads null and the task does nothing.
            /// </summary>
            private WeakReference<ConfinementZoneAttribute> _att = new WeakReference<ConfinementZoneAttribute>(null);

            public ConfinementZoneAttribute Att
            {
                get
                {
                    if (!_att.TryGetTarget(out var result))
                        return null;

                    return result;
                }
                set => _att.SetTarget(value);
            }

            public static CreateConfinementZoneFromAttribute onCreateConfinementZoneFromAttribute(
                ConfinementZoneAttribute att)
            {
                return new CreateConfinementZoneFromAttribute
                {
                    Att = att
                };
            }

            public override void execute()
            {
                if (Att == null)
                    return;

                // The host's type picks the zone kind: an E3DLink host gets a waypoint zone, and
                // any other host gets a shapes zone.
                if (Att.host is E3DLink)
                {
                    var cz = new ConfinementZoneWaypoint(Att.host);
                    cz.ConfinedVessel = Att.ConfinedVessel;
                    // Both managers are fetched with true, so they are requested even if they do
                    // not yet exist when the zone is added.
                    GlobalSingleton.DataModel.GetManager<GeofencesManager>(true).GetChild<ConfinementZonesManager>(true).AddChild(cz);

                }
                else
                {
                    var cz = new ConfinementZoneShapes(Att.host, 1);
                    cz.ConfinedVessel = Att.ConfinedVessel;
                    GlobalSingleton.DataModel.GetManager<GeofencesManager>(true).GetChild<ConfinementZonesManager>(true).AddChild(cz);

                }
                // The attribute is removed only after the zone has taken the vessel from it, so
                // ConfinedVessel is still readable above.
                Att.host.RemoveAttribute(Att.UniqueAttributeId);
            }
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_vesselRef,"Vessel");
            // Only loading queues the conversion; saving just writes the base data and the vessel
            // reference.
            if (ser.IsLoading())
            {
                GlobalSingleton.DataModel.addTimerTask(CreateConfinementZoneFromAttribute.onCreateConfinementZoneFromAttribute(this));
            }
        }
    }
}
