/*
 * Wraps a remote REST API: Login gets an access token through an interactive Auth0 OIDC login and
 * keeps it in _accessToken. Each request method then creates its own HttpClient and sends that
 * token as a Bearer header to an endpoint under Host. POST methods serialize their request with
 * System.Text.Json, writing enums as names, while replies are read back with default options. A
 * non-success status becomes an Exception naming the method, status code and reason phrase, so
 * callers get either parsed data or an exception. Login must finish before the other calls for the
 * header to carry a token.
 */
using IdentityModel.OidcClient;
using NaviModel.Ixrario.Interfaces;
using NaviModel.Ixrario.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace NaviModel.Ixrario.Communication
{
    public class GarnenexCommunicationService : IGarnenexCommunicationService
    {
        /// <summary>
        /// Base address that each endpoint path is joined to by plain string concatenation, so it
        /// must end with a slash; for example Host + "user" forms the user endpoint.
        /// </summary>
        private readonly string Host = "https://api.test.integrity.example/";
        /// <summary>
        /// Set only by a successful Login and read by every request method; before that it is null.
        /// </summary>
        private string _accessToken;

        /// <summary>
        /// Returns the body of a GET to the user endpoint as a raw string, without parsing it.
        /// </summary>
        public async Task<string> GetUserData()
        {
            string responseContent = null;
            //Send request to the Rest API controller on the APIS.
            using (var client = new HttpClient())
            {
                var endpoint = Host + "user";
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
                var response = await client.GetAsync(endpoint);
                if (response.IsSuccessStatusCode)
                {
                    responseContent = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    string error = $"API Request Error: GetUserData {response.StatusCode} - {response.ReasonPhrase}";
                    // For a 401 reply the message reads "API Request Error: GetUserData
                    // Unauthorized - " followed by the server's reason phrase; the other methods
                    // use the same pattern with their own name.
                    throw new Exception(error);
                }
            }

            return responseContent;
        }

        /// <summary>
        /// Runs an interactive OIDC login through Auth0Client and stores the access token for later
        /// requests; when the login reports an error it throws with that error text and leaves the
        /// stored token unchanged.
        /// </summary>
        public async Task Login()
        {
            var options = new Auth0.OidcClient.Auth0ClientOptions
            {
                Domain = "login.auth.example",
                ClientId = "YOUR_CLIENT_ID",
            };
            // Appends offline_access to the client's default scope string, using a space as the
            // separator between OAuth scopes.
            options.Scope = options.Scope + " offline_access";

            var client = new Auth0.OidcClient.Auth0Client(options);

            // Makes logout return the user to the same URI that login redirects to.
            client.Options.PostLogoutRedirectUri = client.Options.RedirectUri;

            // Audience of the API the token is requested for
            Dictionary<string, string> extraParams = new Dictionary<string, string>
            {
                { "audience", "YOUR_API_AUDIENCE" }
            };

            // Attempt login
            var loginResult = await client.LoginAsync(extraParams);
            if (loginResult.IsError)
            {
                throw new Exception(loginResult.Error);
            }
            else
            {
                _accessToken = loginResult.AccessToken;
            }
        }

        /// <summary>
        /// main interface function to request Configuration View
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<IList<Configuration>> RequestConfigurationView(ConfigurationViewRequest request)
        {
            // Starts as an empty list but is replaced by the deserialized reply; a failed request
            // throws rather than returning this empty list.
            IList<Configuration> configuration = new List<Configuration>();

            //Send request to the Rest API controller on the APIS.
            using (var client = new HttpClient())
            {
                var endpoint = Host + "properties/configurationView".ToString();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json")); //ACCEPT header

                // Enums are written as their names and null properties are left out, while
                // non-null values such as a zero-valued enum are still written because only nulls
                // are skipped.
                var jsonOptions = new JsonSerializerOptions
                {
                    Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                    WriteIndented = true
                };
                var jsonPayload = JsonSerializer.Serialize(request, jsonOptions);

                var response = await client.PostAsync(endpoint, new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // Deserialized with default options, so the JSON property names must match the
                    // Configuration members exactly, including case.
                    configuration = JsonSerializer.Deserialize<IList<Configuration>>(responseContent);
                }
                else
                {
                    string error = $"API Request Error: RequestConfigurationView {response.StatusCode} - {response.ReasonPhrase}";
                    throw new Exception(error);
                }
            }

            return configuration;
        }

        /// <summary>
        /// Builds a map from every ConfigItemType value, EMPTY included, to the names of its
        /// configurations by posting one configurationView request per value on a single client.
        /// </summary>
        public async Task<Dictionary<ConfigItemType, List<string>>> RequestAllConfigurations()
        {
            Dictionary<ConfigItemType, List<string>> ConfigItems = new Dictionary<ConfigItemType, List<string>>();

            using (var client = new HttpClient())
            {
                var apiEndpoint = Host + "properties/configurationView";
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                // Enum.GetValues returns the members in order of their underlying value, so
                // requests go out in declaration order; with 17 members that is 17 sequential
                // POSTs, and a single failure throws and discards the map built so far.
                foreach (ConfigItemType cit in Enum.GetValues(typeof(ConfigItemType)))
                {
                    // Init list for the key
                    ConfigItems[cit] = new List<string>();

                    // Fill the list with each call per ConfigItemType
                    ConfigurationViewRequest req = new ConfigurationViewRequest()
                    {
                        configItemType = cit
                    };

                    var jsonOptions = new JsonSerializerOptions
                    {
                        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                        WriteIndented = true
                    };
                    var jsonPayload = JsonSerializer.Serialize(req, jsonOptions);

                    var response = await client.PostAsync(apiEndpoint, new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json"));
                    if (response.IsSuccessStatusCode)
                    {
                        IList<Configuration> configurations = JsonSerializer.Deserialize<IList<Configuration>>(await response.Content.ReadAsStringAsync());
                        // Only the name of each Configuration is kept; a reply with two items
                        // named A and B becomes the list [A, B] for that key.
                        ConfigItems[cit] = configurations.Select(o => o.name).ToList();
                    }
                    else
                    {
                        string error = $"API Request Error: RequestAllConfigurations {response.StatusCode} - {response.ReasonPhrase}";
                        throw new Exception(error);
                    }
                }
            }

            return ConfigItems;
        }

        /// <summary>
        /// GETs the hierarchy properties view and returns it as a list of Property, deserialized
        /// with default options.
        /// </summary>
        public async Task<List<Property>> RequestAllProperties()
        {
            List<Property> properties = new List<Property>();

            //Send request to the Rest API controller on the APIS.
            using (var client = new HttpClient())
            {
                var endpoint = Host + "properties/HierarchyPropertiesView";
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
                var response = await client.GetAsync(endpoint);
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    properties = JsonSerializer.Deserialize<List<Property>>(responseContent);
                }
                else
                {
                    string error = $"API Request Error: RequestAllProperties {response.StatusCode} - {response.ReasonPhrase}";
                    throw new Exception(error);
                }
            }

            return properties;
        }

        /// <summary>
        /// Posts the item dashboard request and returns the parsed response; there is no null
        /// return on failure, which throws instead.
        /// </summary>
        public async Task<ItemDashBoardResponse> RequestItemDashBoard(ItemDashBoardRequest request)
        {
            ItemDashBoardResponse response = null;

            //Send request to the Rest API controller on the APIS.
            using (var client = new HttpClient())
            {
                var endpoint = Host + "SURF/ItemDashboard";

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json")); //ACCEPT header

                // Unlike the configuration requests, WhenWritingDefault also drops properties that
                // hold their type's default, such as 0, false or the first enum member, so those
                // values are not sent at all.
                var jsonOptions = new JsonSerializerOptions
                {
                    Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
                    WriteIndented = true
                };
                var jsonPayload = JsonSerializer.Serialize(request, jsonOptions);

                var httpResponse = await client.PostAsync(endpoint, new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json"));
                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseContent = await httpResponse.Content.ReadAsStringAsync();
                    response = JsonSerializer.Deserialize<ItemDashBoardResponse>(responseContent);
                }
                else
                {
                    string error = $"API Request Error: RequestItemDashBoard {httpResponse.StatusCode} - {httpResponse.ReasonPhrase}";
                    throw new Exception(error);
                }
            }

            return response;
        }

        public async Task<InspectionResultsResponse> RequestInspectionResults(InspectionResultsRequest request)
        {
            InspectionResultsResponse response = null;

            //Send request to the Rest API controller on the APIS.
            using (var client = new HttpClient())
            {
                var endpoint = Host + "SURF/InspectionResults";

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _accessToken);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json")); //ACCEPT header

                // GarnenexDateTimeConverter is added next to the enum converter only for writing
                // the request; the reply is read with default options, without it.
                var jsonOptions = new JsonSerializerOptions
                {
                    Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter(),  new GarnenexDateTimeConverter() },
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
                    WriteIndented = true
                };
                var jsonPayload = JsonSerializer.Serialize(request, jsonOptions);

                var httpResponse = await client.PostAsync(endpoint, new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json"));
                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseContent = await httpResponse.Content.ReadAsStringAsync();
                    response = JsonSerializer.Deserialize<InspectionResultsResponse>(responseContent);
                }
                else
                {
                    string error = $"API Request Error: RequestInspectionResults {httpResponse.StatusCode} - {httpResponse.ReasonPhrase}";
                    throw new Exception(error);
                }
            }

            return response;
        }
    }
}
