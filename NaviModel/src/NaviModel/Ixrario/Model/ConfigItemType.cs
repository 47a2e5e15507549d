/*
 * Lists the configuration categories that can be requested; RequestAllConfigurations sends one
 * request for each member, EMPTY included, and request payloads carry the member's name as text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NaviModel.Ixrario.Model
{
    public enum ConfigItemType
    {
        EMPTY,
        ANOMALY_TYPES,
        ANOMALY_CRITICALITIES,
        ANOMALY_STATUSES,
        ANOMALY_ACTION_STATUSES,
        TASK_TYPES,
        TASK_IDENTS,
        INCOMPLETION_CODES,
        TASK_RESOURCES,
        PROCEDURES,
        WORKPACK_STATUSES,
        WORKPACK_TYPES,
        WORKPACK_COST_CODES,
        SURF_VESSELS,
        SURF_SPREADS,
        ROLES,
        HIERARCHIES
    }
}
