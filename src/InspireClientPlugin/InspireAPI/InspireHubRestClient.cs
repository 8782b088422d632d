/*
 * Wraps the hub's REST entity API for the UAV status entity, the UAV command entity and alarm
 * entities. Each public call builds a URL from InspireHubConfig and sends it through one of the
 * two SendRequest overloads, both of which attach the bearer token. The HTTP status is then mapped
 * to a result: raw JSON text on 200 for reads, and true on 204 for patches. No response body is
 * parsed here; callers deserialise it themselves.
 */
using InspireClientPlugin.InspireAPI.Config;
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using static InspireClientPlugin.InspireAPI.Model.FlightPathStatus;


namespace InspireClientPlugin.InspireAPI
{
    // Handles communication with INSPIRE REST API
    internal class InspireHubRestClient
    {
        // Internals
        private static string UAVStatusId { get { return InspireHubConfig.GetUavId("UAVStatus"); } }
        /// <summary>
        /// Recomputed from the configuration on every access, so a changed UAV ID takes effect on
        /// the next request.
        /// </summary>
        private static string UAVCommandId { get { return InspireHubConfig.GetUavId("UAVCommand"); } }

        private static async Task<IRestResponse> SendRequest(Method method, String endpoint)
        {
            // A new RestClient is built for every request, with the full URL as its base and no
            // resource path on the request.
            RestClient client = new RestClient(endpoint)
            {
                Timeout = -1
            };
            RestRequest request = new RestRequest(method);
            // The token is read at send time, so a token set or loaded later is used without
            // recreating anything.
            request.AddHeader("Authorization", "Bearer " + InspireHubConfig.GetToken());
            return await client.ExecuteAsync(request);
        }

        private static async Task<IRestResponse> SendRequest(Method method, String endpoint, Object jsonObject)
        {
            RestClient client = new RestClient(endpoint)
            {
                Timeout = -1
            };

            RestRequest request = new RestRequest(method);
            request.AddHeader("Authorization", "Bearer " + InspireHubConfig.GetToken());
            request.AddHeader("Content-type", "application/json; charset=utf-8");
            // Callers pass text already produced by JsonConvert.SerializeObject rather than the
            // object itself.
            request.AddJsonBody(jsonObject);

            return await client.ExecuteAsync(request);
        }

        private static async Task<IRestResponse> RequestGetAsync(String endpoint)
        {
            return await SendRequest(Method.GET, endpoint);
        }

        private static async Task<IRestResponse> RequestPostAsync(String endpoint, Object jsonObject)
        {
            return await SendRequest(Method.POST, endpoint, jsonObject);
        }

        private static async Task<IRestResponse> RequestPutAsync(String endpoint, Object jsonObject)
        {
            return await SendRequest(Method.PUT, endpoint, jsonObject);
        }
        
        private static async Task<IRestResponse> RequestPatchAsync(String endpoint, Object jsonObject)
        {
            return await SendRequest(Method.PATCH, endpoint, jsonObject);
        }

        // Public 
        public static async Task<Object> GetStatusAsync(params string[] attributes)
        {
            var queryAttributes = string.Join(",", attributes);
            // Attributes are joined with commas into the query; for example, ("location",
            // "heading") gives /v2/entities/urn:ngsi-ld:UAVStatus:7?attrs=location,heading, and
            // with no arguments the query is just "?attrs=".
            var getResponse = await RequestGetAsync(InspireHubConfig.GetEndpoint("/v2/entities/" + UAVStatusId + "?attrs=" + queryAttributes));
            if (getResponse.StatusCode == HttpStatusCode.OK)
            {
                // Returns the body as a string typed as Object; any other status yields null.
                return getResponse.Content;
            }
            return null;
        }

        public static async Task<bool> UpdateStatusAsync(Object attribute)
        {
            // PATCH to the entity's /attrs path; only 204 No Content counts as success, so a 200
            // response also returns false.
            var updateResponse = await RequestPatchAsync(InspireHubConfig.GetEndpoint("/v2/entities/" + UAVStatusId + "/attrs"), JsonConvert.SerializeObject(attribute));
            if (updateResponse.StatusCode == HttpStatusCode.NoContent)
            {
                return true;
            }
            return false;
        }

        public static async Task<bool> UpdateCommandAsync(Object attribute)
        {
            // Same pattern as UpdateStatusAsync, aimed at the command entity.
            var updateResponse = await RequestPatchAsync(InspireHubConfig.GetEndpoint("/v2/entities/" + UAVCommandId + "/attrs"), JsonConvert.SerializeObject(attribute));
            if (updateResponse.StatusCode == HttpStatusCode.NoContent)
            {
                return true;
            }
            return false;
        }

        public static async Task<Object> GetCommandAsync(params string[] attributes)
        {
            var queryAttributes = string.Join(",", attributes);
            // The WebSocket client calls this to seed its remembered command state.
            var getResponse = await RequestGetAsync(InspireHubConfig.GetEndpoint("/v2/entities/" + UAVCommandId + "?attrs=" + queryAttributes));
            if (getResponse.StatusCode == HttpStatusCode.OK)
            {
                return getResponse.Content;
            }
            return null;
        }


        // ALARM

        public static async Task<Object> GetAlarmStatus(string alarmName)
        {
            // alarmName is used as the full entity ID exactly as given, not passed through
            // GetUavId, and only validFrom and validTo are requested.
            var getResponse = await RequestGetAsync(InspireHubConfig.GetEndpoint("/v2/entities/" + alarmName + "?attrs=validFrom,validTo"));
            if (getResponse.StatusCode == HttpStatusCode.OK)
            {
                return getResponse.Content;
            }
            return null;
        }





    }
}
