/*
 * Asks the v1 API to render a survey's file as points. VisualizeFileAsPointsAsync checks its
 * arguments, copies the domain settings into RenderPointsRequestDtoV1 and serializes them. For
 * vector products it then edits the JSON text, removing z_positive_down and nulling the vertical
 * settings, before posting it through the shared security service. The two helpers parse the JSON
 * into a JObject, change one property under "params" or at the top level, and return compact JSON,
 * or return the input unchanged if parsing fails.
 */
using ObvoRix.Interfaces;
using ObvoRix.Models.Domain;
using ObvoRix.Models.DTO.V1;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ObvoRix.Services.V1
{
    public class SurveyManagementServiceV1 : ISurveyManagementServiceStrategy
    {
        /// <summary>
        /// All HTTP traffic goes through this service, which adds the bearer header and refreshes
        /// the token when needed.
        /// </summary>
        private readonly ISecurityServiceStrategy _authService;
        private readonly string _visualizeFileFromSurveyEndpointTemplate;

        public SurveyManagementServiceV1(ISecurityServiceStrategy authService)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));

            // The placeholders are filled by plain string replacement in
            // VisualizeFileAsPointsAsync.
            _visualizeFileFromSurveyEndpointTemplate = "/surveys/{surveyUUID}/files/{fileUUID}/render";
        }

        /// <summary>
        /// Visualizes a file by converting it to points for a given survey.
        /// </summary>
        /// <param name="surveyUUID">The UUID of the survey containing the file.</param>
        /// <param name="fileUUID">The UUID of the file to visualize.</param>
        /// <param name="renderPointsConfig">Configuration settings for rendering the points.</param>
        /// <returns>A task that resolves to true if the operation was successful.</returns>
        public async Task<bool> VisualizeFileAsPointsAsync(string surveyUUID, string fileUUID, RenderPointsRequestDomain renderPointsConfig)
        {
            // Null or empty UUIDs are rejected up front, since they would leave an empty segment
            // in the endpoint path.
            if (string.IsNullOrEmpty(surveyUUID))
            {
                throw new ArgumentException("Survey UUID cannot be null or empty", nameof(surveyUUID));
            }

            if (string.IsNullOrEmpty(fileUUID))
            {
                throw new ArgumentException("File UUID cannot be null or empty", nameof(fileUUID));
            }

            if (renderPointsConfig == null)
            {
                throw new ArgumentNullException(nameof(renderPointsConfig));
            }

            // A field-for-field copy with no values converted or defaulted, so the vector-specific
            // changes happen later on the JSON text.
            RenderPointsRequestDtoV1 renderPointsRequestDto = MapToRenderPointsRequestDto(renderPointsConfig);
            // The DTO attributes set no null or default skipping, so every params field appears in
            // this string before the vector edits.
            string jsonString = JsonConvert.SerializeObject(renderPointsRequestDto);

            // This is an exact, case-sensitive match: "Vector" or "VECTOR" skips the edits and
            // sends every field as mapped.
            if (renderPointsRequestDto.Params.DataProductType == "vector")
            {
                // Remove the "z_positive_down" element if data product type is 'vector'
                jsonString = RemoveJsonElement("z_positive_down", jsonString);

                // Set the "vertical_epsg" element to null if data product type is 'vector'
                jsonString = SetJsonElementValue("vertical_epsg", null, jsonString);

                // Set the "custom_vertical_offset" element to null if data product type is 'vector'
                jsonString = SetJsonElementValue("custom_vertical_offset", null, jsonString);
            }
            
            // For example, survey "s1" and file "f1" give /surveys/s1/files/f1/render.
            string endpointUri = _visualizeFileFromSurveyEndpointTemplate.Replace("{surveyUUID}", surveyUUID).Replace("{fileUUID}", fileUUID);
            StringContent content = new StringContent(jsonString, Encoding.UTF8, "application/json");
            // This can throw UnauthorizedAccessException when the token cannot be refreshed, or
            // InvalidOperationException when the resolved URL is not HTTPS.
            HttpResponseMessage response = await _authService.SendAuthenticatedPostRequestAsync(endpointUri, content);
            // Any non-2xx status throws HttpRequestException here, so the returned value is true
            // whenever the method returns.
            response.EnsureSuccessStatusCode();

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Removes one property, looking inside "params" first and at the top level only when that
        /// fails, so a key present in both places is removed from "params" alone.
        /// </summary>
        private string RemoveJsonElement(string element, string jsonString)
        {
            // Null or empty inputs return the JSON text untouched.
            if (string.IsNullOrEmpty(element) || string.IsNullOrEmpty(jsonString))
            {
                return jsonString;
            }

            try
            {
                JObject jsonObject = JObject.Parse(jsonString);

                // Direct search within "params"
                if (jsonObject["params"] is JObject parameters && parameters.Property(element) != null)
                {
                    parameters.Property(element).Remove();
                }
                else if (jsonObject.Property(element) != null)
                {
                    jsonObject.Property(element).Remove();
                }

                // Formatting.None keeps the output on one line, like the JsonConvert output it
                // replaces.
                return jsonObject.ToString(Formatting.None);
            }
            catch
            {
                // Unparsable JSON, or a top level that is not an object, leaves the text as it
                // was.
                return jsonString;
            }
        }

        /// <summary>
        /// Replaces the value of an existing property, searching "params" before the top level; a
        /// key found in neither place is not added.
        /// </summary>
        private string SetJsonElementValue(string element, object value, string jsonString)
        {
            if (string.IsNullOrEmpty(element) || string.IsNullOrEmpty(jsonString))
            {
                return jsonString;
            }

            try
            {
                JObject jsonObject = JObject.Parse(jsonString);

                JObject parameters = jsonObject["params"] as JObject;

                // Direct search within "params"
                if (parameters != null && parameters.Property(element) != null)
                {
                    // A null value is written as a JSON null rather than removing the key; e.g.
                    // "custom_vertical_offset":0 becomes "custom_vertical_offset":null.
                    parameters[element] = value != null ? JToken.FromObject(value) : null;
                }
                else if (jsonObject.Property(element) != null)
                {
                    jsonObject[element] = value != null ? JToken.FromObject(value) : null;
                }

                return jsonObject.ToString(Formatting.None);
            }
            catch
            {
                // On a parse failure the original text is returned, so the request goes out
                // without this change.
                return jsonString;
            }
        }

        private RenderPointsRequestDtoV1 MapToRenderPointsRequestDto(RenderPointsRequestDomain renderPointsConfig)
        {
            return new RenderPointsRequestDtoV1
            {
                Params = new RenderPointsParamsDtoV1
                {
                    CustomVerticalOffset = renderPointsConfig.CustomVerticalOffset,
                    DataProductSubtype = renderPointsConfig.DataProductSubtype,
                    DataProductType = renderPointsConfig.DataProductType,
                    VectorColour = renderPointsConfig.VectorColour,
                    ElevUnits = renderPointsConfig.ElevUnits,
                    Epsg = renderPointsConfig.Epsg,
                    Name = renderPointsConfig.Name,
                    OrgUuid = renderPointsConfig.OrgUuid,
                    VerticalEpsg = renderPointsConfig.VerticalEpsg,
                    ZPositiveDown = renderPointsConfig.ZPositiveDown
                }
            };
        }
    }
}
