/*
 * Extends HttpClient with GET, PUT and POST helpers for JSON that turn failed responses into
 * ServiceException. Requests go through GetAsync, SendJsonAsync or SendAsync. On a non-success
 * status, CreateServiceException reads the body and first tries to rebuild a nested server
 * exception from its ExceptionMessage, ExceptionType, StackTrace and InnerException fields.
 * Failing that, it uses the Message and ExceptionMessage fields, and last of all a generic text
 * with the reason phrase. The GET helpers and SetSectionName change the client's
 * DefaultRequestHeaders, which every later request on that client shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Garnovo.Barcoding;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garnovo.BarcodeClient.Services
{
    public static class HttpClientExtensionMethods
    {
        /// <summary>
        /// Shape of a serialized server exception. InnerException nests the same shape, so a chain
        /// of any depth maps onto linked instances of this class.
        /// </summary>
        private class JsonException
        {
            public string ExceptionMessage { get; set; }
            public string ExceptionType { get; set; }
            public string StackTrace { get; set; }

            public JsonException InnerException { get; set; }
        }

        /// <summary>
        /// Sets or clears the Section header sent with every request on this client, and a null
        /// name only removes it. The old value is removed first because Add would otherwise keep
        /// both values under the same header.
        /// </summary>
        public static void SetSectionName(this HttpClient client, string sectionName)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (client.DefaultRequestHeaders.Contains("Section"))
            {
                client.DefaultRequestHeaders.Remove("Section");
            }

            if (sectionName != null)
            {
                client.DefaultRequestHeaders.Add("Section", sectionName);
            }
        }
        public static async Task<T> GetJsonAsync<T>(this HttpClient client, string requestUri)
        {
            // Accept is reset rather than appended to, so repeated calls do not pile up duplicate
            // application/json entries. This still changes the shared default headers for all
            // later requests on the client.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return await client.GetAsync(requestUri, async r =>
            {
                var content = await r.Content.ReadAsStringAsync();
                // A body of JSON null deserializes to default(T) rather than throwing.
                return JsonConvert.DeserializeObject<T>(content);
            });
        }
        /// <summary>
        /// Sends the same Accept header as the JSON GET but reads raw bytes. With decompress true
        /// (the default) the payload goes through the Decompress extension; otherwise it is
        /// returned as received.
        /// </summary>
        public static async Task<byte[]> GetByteArrayAsync(this HttpClient client, string requestUri, bool decompress = true)
        {
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return await client.GetAsync(requestUri, async r =>
            {
                var content = await r.Content.ReadAsByteArrayAsync();

                return decompress ? content.Decompress() : content;
            });
        }

        /// <summary>
        /// Core GET path. The callback runs only on a success status and produces the result, while
        /// any other status is turned into a ServiceException and thrown, so the callback never
        /// sees a failed response.
        /// </summary>
        public static async Task<T> GetAsync<T>(this HttpClient client, string requestUri, Func<HttpResponseMessage, Task<T>> onResponseSuccess)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }
            if (requestUri == null)
            {
                throw new ArgumentNullException(nameof(requestUri));
            }
            if (onResponseSuccess == null)
            {
                throw new ArgumentNullException(nameof(onResponseSuccess));
            }

            var responseMessage = await client.GetAsync(requestUri);
            if (responseMessage.IsSuccessStatusCode)
            {
                return await onResponseSuccess(responseMessage);
            }
            else throw await CreateServiceException(responseMessage, requestUri);
        }

        public static async Task<HttpResponseMessage> PutAsync(this HttpClient client, string requestUri)
        {
            return await SendAsync(client, requestUri, HttpMethod.Put, true);
        }
        /// <summary>
        /// throwOnFail is forced to true, so the body is deserialized into TResult only after a
        /// success status.
        /// </summary>
        public static async Task<TResult> PutJsonAsync<TValue, TResult>(this HttpClient client, string requestUri, TValue value)
        {
            var response = await SendJsonAsync(client, requestUri, value, HttpMethod.Put, true);
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResult>(content);
        }
        /// <summary>
        /// With throwOnFail false the raw response is returned even on error, leaving the status
        /// check to the caller.
        /// </summary>
        public static async Task<HttpResponseMessage> PutJsonAsync<T>(this HttpClient client, string requestUri, T value, bool throwOnFail = true)
        {
            return await SendJsonAsync<T>(client, requestUri, value, HttpMethod.Put, throwOnFail);
        }
        public static async Task<TResult> PostJsonAsync<TValue, TResult>(this HttpClient client, string requestUri, TValue value)
        {
            var response = await SendJsonAsync(client, requestUri, value, HttpMethod.Post, true);
            string content = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResult>(content);
        }
        public static async Task<HttpResponseMessage> PostJsonAsync<T>(this HttpClient client, string requestUri, T value, bool throwOnFail = true)
        {
            return await SendJsonAsync<T>(client, requestUri, value, HttpMethod.Post, throwOnFail);
        }

        /// <summary>
        /// Builds the exception in three tiers. First comes a structured server exception with an
        /// exact-case ExceptionMessage. Next are Message and ExceptionMessage looked up without
        /// regard to case, so {"message":"Bad","exceptionMessage":"X"} gives 'Bad [X]', while the
        /// placeholder 'An error has occurred.' is replaced by X outright. Last comes a generic
        /// text with request URI, reason phrase and raw body.
        /// </summary>
        public static async Task<ServiceException> CreateServiceException(this HttpResponseMessage response, string requestUri)
        {
            var responseContent = await response.Content.ReadAsStringAsync();
            var serviceException = CreateServiceExceptionFromJson(response, requestUri, responseContent);
            if (serviceException != null)
            {
                return serviceException;
            }
            if (TryGetJsonValue(responseContent, "Message", out string message))
            {
                if (TryGetJsonValue(responseContent, "ExceptionMessage", out string exceptionMessage) && !string.IsNullOrWhiteSpace(exceptionMessage))
                {
                    message = message == "An error has occurred."
                        ? exceptionMessage
                        : FormattableString.Invariant($"{message} [{exceptionMessage}]");
                }

                // Cuts off a trailing 'Parameter name' section and its preceding line breaks, e.g.
                // 'Value is bad\r\nParameter name: id' becomes 'Value is bad'. An index of 0 is
                // ignored, so a message that starts with that phrase is not emptied.
                int parameterStartIndex = message.IndexOf("Parameter name", StringComparison.OrdinalIgnoreCase);
                if (parameterStartIndex > 0)
                {
                    message = message.Substring(0, parameterStartIndex).TrimEnd('\r', '\n');
                }
            }
            else message = FormattableString.Invariant($"Error calling '{requestUri}'. Reason: '{response.ReasonPhrase}' [{responseContent}]");

            return new ServiceException(message, requestUri, responseContent, response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Serializes value with default Json.NET settings into an application/json body. A failed
        /// status throws only when throwOnFail is set; otherwise the response is handed back as it
        /// is.
        /// </summary>
        private static async Task<HttpResponseMessage> SendJsonAsync<T>(this HttpClient client, string requestUri, T value, HttpMethod httpMethod, bool throwOnFail)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }
            if (requestUri == null)
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            var valueJson = JsonConvert.SerializeObject(value);
            var request = new HttpRequestMessage(httpMethod, requestUri)
            {
                Content = new StringContent(valueJson)
                {
                    Headers =
                    {
                        ContentType = new MediaTypeHeaderValue("application/json")
                    }
                }
            };

            var response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode && throwOnFail)
            {
                throw await CreateServiceException(response, requestUri);
            }
            return response;
        }
        /// <summary>
        /// Same flow as SendJsonAsync but sends no body; the content-free PutAsync overload uses
        /// it.
        /// </summary>
        private static async Task<HttpResponseMessage> SendAsync(this HttpClient client, string requestUri, HttpMethod httpMethod, bool throwOnFail)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }
            if (requestUri == null)
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            var request = new HttpRequestMessage(httpMethod, requestUri);

            var response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode && throwOnFail)
            {
                throw await CreateServiceException(response, requestUri);
            }
            return response;
        }

        /// <summary>
        /// Looks up a top-level property without regard to case. Malformed JSON gives false instead
        /// of an exception, so CreateServiceException can fall back to its generic message.
        /// </summary>
        private static bool TryGetJsonValue<T>(string json, string propertyName, out T value)
        {
            try
            {
                var o = JObject.Parse(json);

                if (o.TryGetValue(propertyName, StringComparison.OrdinalIgnoreCase, out var token))
                {
                    value = token.Value<T>();
                    return true;
                }
            }
            catch (JsonReaderException) { }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Returns null when the body does not parse as a JSON object or has no usable
        /// ExceptionMessage, which tells CreateServiceException to try its next tier.
        /// </summary>
        private static ServiceException CreateServiceExceptionFromJson(HttpResponseMessage response, string requestUri, string responseContent)
        {
            try
            {
                var oException = JObject.Parse(responseContent);
                var properties = oException.Properties().ToList();

                var jsonException = BuildJsonException(properties);
                return BuildServiceException(response, requestUri, responseContent, jsonException);
            }
            catch (JsonReaderException) { }

            return null;
        }
        /// <summary>
        /// Builds the inner chain first, so each nested JSON level becomes the InnerException of
        /// the ServiceException above it; a level with a blank message ends the chain there.
        /// </summary>
        private static ServiceException BuildServiceException(HttpResponseMessage response, string requestUri, string responseContent, JsonException jsonException)
        {
            if (jsonException == null || string.IsNullOrWhiteSpace(jsonException.ExceptionMessage))
            {
                return null;
            }

            Exception innerException = BuildServiceException(response, requestUri, responseContent, jsonException.InnerException);
            return new ServiceException(jsonException.ExceptionMessage, requestUri, responseContent, response.StatusCode, response.ReasonPhrase,
                                            jsonException.ExceptionType, jsonException.StackTrace, innerException);
        }
        private static JsonException BuildJsonException(List<JProperty> properties)
        {
            // Matches names exactly, with case, unlike TryGetJsonValue. A missing property gives
            // null, and a non-string value gives its JSON text.
            string GetStringValue(string propertyName)
            {
                var token = properties.FirstOrDefault(o => o.Name == propertyName);
                return token?.Value.ToString();
            }

            // check if properties match expectations
            if (properties == null || properties.Count == 0)
            {
                return null;
            }

            try
            {
                // create exception
                var jsonException = new JsonException()
                {
                    ExceptionMessage = GetStringValue(nameof(JsonException.ExceptionMessage)),
                    ExceptionType = GetStringValue(nameof(JsonException.ExceptionType)),
                    StackTrace = GetStringValue(nameof(JsonException.StackTrace)),
                };
                if (string.IsNullOrWhiteSpace(jsonException.ExceptionMessage))
                {
                    return null;
                }

                // check for inner exception
                var property = properties.FirstOrDefault(o => o.Name == nameof(JsonException.InnerException));
                // Only an object-valued InnerException is followed; a null or scalar value leaves
                // InnerException null. Each nested object is parsed by these same rules, including
                // dropping a level whose ExceptionMessage is blank.
                if (property != null && property.HasValues)
                {
                    if (property.Value is JObject oInnerException)
                    {
                        var innerProperties = oInnerException.Properties().ToList();
                        jsonException.InnerException = BuildJsonException(innerProperties);
                    }
                }

                return jsonException;
            }
            catch (JsonReaderException) { }

            return null;
        }
    }
}
