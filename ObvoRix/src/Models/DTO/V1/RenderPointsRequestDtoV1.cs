/*
 * Builds the JSON body sent to the survey file render endpoint. It is a single "params" object
 * with snake_case keys for the product type and subtype, colour, elevation units, horizontal and
 * vertical EPSG codes, name, organisation UUID, vertical offset and z direction.
 */
using Newtonsoft.Json;

namespace ObvoRix.Models.DTO.V1
{
    public class RenderPointsRequestDtoV1
    {
        [JsonProperty("params")]
        public RenderPointsParamsDtoV1 Params { get; set; }
    }

    public class RenderPointsParamsDtoV1
    {
        /// <summary>
        /// As a non-nullable double this is always written, as 0 when unset;
        /// SurveyManagementServiceV1 replaces it with null in the JSON text for vector products.
        /// </summary>
        [JsonProperty("custom_vertical_offset")]
        public double CustomVerticalOffset { get; set; }

        [JsonProperty("data_product_subtype")]
        public string DataProductSubtype { get; set; }

        [JsonProperty("data_product_type")]
        public string DataProductType { get; set; }

        [JsonProperty("vector_color")]
        public string VectorColour { get; set; }

        [JsonProperty("elev_units")]
        public string ElevUnits { get; set; }

        [JsonProperty("epsg")]
        public string Epsg { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("org_uuid")]
        public string OrgUuid { get; set; }

        [JsonProperty("vertical_epsg")]
        public string VerticalEpsg { get; set; }

        [JsonProperty("z_positive_down")]
        public bool ZPositiveDown { get; set; }
    }
}
