/*
 * A base class for REST calls: the public methods build a request, run the subclass's before-send
 * hook, add custom headers and send it through one shared HttpClient. The observable methods defer
 * sending to DoRequest, which turns each reply into a value or an HttpException. Load and
 * PostMultiForm are async instead; they log failures and return default or null rather than
 * throwing.
 */
using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.IO;

using System.Net.Http;

using System.Net.Http.Headers;

using System.Reactive.Linq;

using System.Reactive.Threading.Tasks;

using System.Text;



namespace OddishClientLib.Http

{

    /// <summary>
    /// Carries a server error code, an HTTP status, or 600 from DoRequest, along with the message.
    /// </summary>
    public class HttpException : Exception

    {

        public int Code { get; private set; }



        public HttpException(int code, string message) : base(message)

        {

            Code = code;

        }

    }



    public class OddishHttpRequestMessage : HttpRequestMessage { }



    /// <summary>
    /// These are the codes an HttpException carries. DoRequest uses 600 for every transport, hook
    /// or JSON failure; other codes come from the server's error body or from the HTTP status.
    /// </summary>
    public class RestApiCode

    {

        public const int Success = 0;



        // Resource forbiden

        public const int Forbiden = 403;



        // Resource notfound

        public const int NotFound = 404;



        // Http request cannot be connected, cannot find host

        public const int CannotConnection = 600;



        // No real name registered

        public const int NoRealNameRegistration = 1001;



        // Unknow error

        public const int UnknowError = -1;

    }



    public abstract class NetworkService

    {

        /// <summary>
        /// DoRequest passes every response to the after-receive hook together with its full body,
        /// before any status handling, and an exception from either hook there fails the request
        /// with code 600; Load and PostMultiForm never call the after-receive hook.
        /// </summary>
        protected abstract void ProcessBeforeSendingRequest(HttpRequestMessage request);
        protected abstract void ProcessAfterReceivedResponse(HttpResponseMessage response, byte[] responseBody);


        /// <summary>
        /// A single HttpClient is shared by every instance and subclass and built once by the
        /// static constructor; its WebProxy has no address, so requests bypass the system proxy.
        /// </summary>
        private static HttpClient SingleClient { get; set; }
        
        static NetworkService()
        {
            SingleClient = new HttpClient(new HttpClientHandler()
            {
                Proxy = new System.Net.WebProxy()
            });
        }



        /// <summary>
        /// This runs after ProcessBeforeSendingRequest, so these headers are added on top of the
        /// hook's; Headers.Add throws on content header names such as Content-Type and on invalid
        /// values.
        /// </summary>
        private void AddCustomHeaders(HttpRequestMessage request, Dictionary<string, string> customHeaders)
        {

            if (customHeaders == null || customHeaders.Count == 0)

            {

                return;

            }



            foreach (var keyValuePair in customHeaders)

            {

                request.Headers.Add(keyValuePair.Key, keyValuePair.Value);

            }

        }



        /// <summary>
        /// The URI, the hook and the custom headers run now on the calling thread, so a malformed
        /// url throws from this call; the HTTP work waits for a subscription. The reply is read as
        /// {code, message, entity}, and only entity is emitted.
        /// </summary>
        public IObservable<T> GetOne<T>(string url, Dictionary<string, string> customHeaders = null)

        {

            var request = new OddishHttpRequestMessage

            {

                RequestUri = new Uri(url),

                Method = HttpMethod.Get

            };



            ProcessBeforeSendingRequest(request);

            AddCustomHeaders(request, customHeaders);



            return DoRequest<SingleEntityResponse<T>>(request).Select((singleEntityResponse) =>

            {

                return singleEntityResponse.Entity;

            });

        }



        /// <summary>
        /// Reads {entities, total} and wraps both, unchanged, in a QueryCollection.
        /// </summary>
        public IObservable<QueryCollection<T>> GetAll<T>(string url, Dictionary<string, string> customHeaders = null)

        {

            var request = new OddishHttpRequestMessage

            {

                RequestUri = new Uri(url),

                Method = HttpMethod.Get

            };

            ProcessBeforeSendingRequest(request);

            AddCustomHeaders(request, customHeaders);



            return DoRequest<QueryEntityResponse<T>>(request).Select((queryEntityResponse) =>

            {

                return new QueryCollection<T>(queryEntityResponse.Entities, queryEntityResponse.Total);

            });

        }



        /// <summary>
        /// POSTs T2 serialized as UTF-8 JSON and reads the reply as a collection of T1, so the
        /// query type and the result type can differ.
        /// </summary>
        public IObservable<QueryCollection<T1>> Query<T1, T2>(string url, T2 queryJsonData, Dictionary<string, string> customHeaders = null)

        {

            var jsonMsg = JsonConvert.SerializeObject(queryJsonData);

            var content = new StringContent(jsonMsg, Encoding.UTF8, "application/json");

            var request = new OddishHttpRequestMessage

            {

                RequestUri = new Uri(url),

                Method = HttpMethod.Post,

                Content = content

            };

            ProcessBeforeSendingRequest(request);

            AddCustomHeaders(request, customHeaders);



            return DoRequest<QueryEntityResponse<T1>>(request).Select((queryEntityResponse) =>

            {

                return new QueryCollection<T1>(queryEntityResponse.Entities, queryEntityResponse.Total);

            });

        }



        /// <summary>
        /// The emitted value is a new object deserialized from the reply's entity, not the one
        /// passed in.
        /// </summary>
        public IObservable<T> Create<T>(string url, T entityJsonData, Dictionary<string, string> customHeaders = null)

        {

            var jsonMsg = JsonConvert.SerializeObject(entityJsonData);

            var content = new StringContent(jsonMsg, Encoding.UTF8, "application/json");

            var request = new OddishHttpRequestMessage

            {

                RequestUri = new Uri(url),

                Method = HttpMethod.Post,

                Content = content

            };

            ProcessBeforeSendingRequest(request);

            AddCustomHeaders(request, customHeaders);



            return DoRequest<SingleEntityResponse<T>>(request).Select((singleEntityResponse) =>

            {

                return singleEntityResponse.Entity;

            });

        }



        /// <summary>
        /// Works like Create, but the method is PATCH, built by name.
        /// </summary>
        public IObservable<T> Update<T>(string url, T entityJsonData, Dictionary<string, string> customHeaders = null)

        {

            var jsonMsg = JsonConvert.SerializeObject(entityJsonData);

            var content = new StringContent(jsonMsg, Encoding.UTF8, "application/json");

            var request = new OddishHttpRequestMessage

            {

                RequestUri = new Uri(url),

                Method = new HttpMethod("PATCH"),

                Content = content

            };

            ProcessBeforeSendingRequest(request);

            AddCustomHeaders(request, customHeaders);



            return DoRequest<SingleEntityResponse<T>>(request).Select((singleEntityResponse) =>

            {

                return singleEntityResponse.Entity;

            });

        }



        /// <summary>
        /// Sends DELETE with no body and emits the entity from the reply.
        /// </summary>
        public IObservable<T> Delete<T>(string url, Dictionary<string, string> customHeaders = null)

        {

            var request = new OddishHttpRequestMessage

            {

                RequestUri = new Uri(url),

                Method = HttpMethod.Delete

            };

            ProcessBeforeSendingRequest(request);

            AddCustomHeaders(request, customHeaders);



            return DoRequest<SingleEntityResponse<T>>(request).Select((singleEntityResponse) =>

            {

                return singleEntityResponse.Entity;

            });

        }



        /// <summary>
        /// Returns a cold observable: each subscription sends the request synchronously on the
        /// subscribing thread and blocks on Wait for the headers and the body. It then emits at
        /// most one value and completes, or ends with an error. A second subscription resends the
        /// same request object, which HttpClient refuses, so that subscription ends with code 600.
        /// </summary>
        private IObservable<T> DoRequest<T>(OddishHttpRequestMessage request)

        {

            return Observable.Create<T>((subscriber) =>

            {

                HttpResponseMessage response = null;

                byte[] bodyData = new byte[] { };

                // Any exception while sending, while reading the body or inside
                // ProcessAfterReceivedResponse is reported as code 600, for example an unknown
                // host or a hook that throws.
                try

                {

                    response = SingleClient.SendAsync(request).ToObservable().Wait();

                    bodyData = response.Content.ReadAsByteArrayAsync().ToObservable().Wait();

                    ProcessAfterReceivedResponse(response, bodyData);

                }

                catch (Exception ex)

                {

                    Console.WriteLine("[NetworkService.Error] DoRequest error [{0}]", ex.Message);

                    subscriber.OnError(new HttpException(RestApiCode.CannotConnection, ex.Message));

                    // Rx ignores this OnCompleted because OnError has already ended the sequence.
                    subscriber.OnCompleted();

                    return () => { };

                }



                if (response.IsSuccessStatusCode)

                {

                    // A 2xx body is parsed as T; a body that is not JSON gives error 600.
                    T retObj;

                    try

                    {

                        retObj = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bodyData));

                    }

                    catch (Newtonsoft.Json.JsonException ex)

                    {

                        subscriber.OnError(new HttpException(RestApiCode.CannotConnection, ex.Message));

                        // Returning here skips the OnCompleted below; OnError alone ends the
                        // sequence.
                        return () => { };

                    }

                    subscriber.OnNext(retObj);

                }

                else

                {

                    Console.WriteLine("[NetworkService.Error] DoRequest http error, url [{0}], code [{1}], body [{2}]", request.RequestUri, response.StatusCode, Encoding.UTF8.GetString(bodyData));

                    // For example, a 403 with the body {"code":1001,"message":"m"} gives
                    // HttpException(1001, "m"), while a JSON body that lacks "code" gives Code 0.
                    Error error = null;

                    try

                    {

                        error = JsonConvert.DeserializeObject<Error>(Encoding.UTF8.GetString(bodyData));

                    }

                    catch (Newtonsoft.Json.JsonException)

                    {

                        // For example, a 404 with the plain text "not found" gives
                        // HttpException(404, "not found").
                        error = new Error((int)response.StatusCode, Encoding.UTF8.GetString(bodyData));

                    }

                    // DeserializeObject returns null for an empty body or for the literal null, so
                    // the status fallback is needed here as well.
                    if (error == null)

                    {

                        error = new Error((int)response.StatusCode, Encoding.UTF8.GetString(bodyData));

                    }

                    subscriber.OnError(new HttpException(error.Code, error.Message));

                }

                subscriber.OnCompleted();



                // The work is finished by the time Subscribe returns, so disposing the
                // subscription has nothing left to cancel.
                return () => { };

            });

        }



        /// <summary>
        /// An awaitable alternative to GetOne that does not throw: a bad url, a network error or a
        /// hook exception is logged and returns default(T). A non-2xx status also gives default(T),
        /// so callers cannot tell a failure from a null entity.
        /// </summary>
        public async System.Threading.Tasks.Task<T> Load<T>(string url, Dictionary<string, string> customHeaders = null)

        {

            try

            {

                var request = new HttpRequestMessage

                {

                    RequestUri = new Uri(url),

                    Method = HttpMethod.Get

                };

                ProcessBeforeSendingRequest(request);

                AddCustomHeaders(request, customHeaders);

                var response = await SingleClient.SendAsync(request);

                // If a 2xx body is not valid JSON, FromJsonStream returns null and reading .Entity
                // throws, which the catch turns into default(T).
                return await HandleSingleEntityError<T>(response);

            } catch (Exception e) {

                Console.WriteLine("[NetworkService.Error] Load error, {0}", e);

                return default(T);

            }

        }



        /// <summary>
        /// Sends text fields and files as multipart/form-data and returns the reply as a
        /// FileResponse. It returns null on any exception, including a null array or a file that
        /// cannot be opened. Each Item1 is the form field name, and each file is sent under its
        /// OddishPath file name.
        /// </summary>
        public async System.Threading.Tasks.Task<FileResponse> PostMultiForm(string url, Tuple<string, string>[] valueContents, Tuple<string, OddishPath>[] fileContents, Dictionary<string, string> customHeaders = null)

        {

            try

            {

                // Disposing the form closes the file streams added to it.
                using var form = new MultipartFormDataContent();



                foreach (var valueContent in valueContents)

                {

                    form.Add(new StringContent(valueContent.Item2), valueContent.Item1);

                }



                foreach (var fileContent in fileContents)

                {

                    // Files are opened before anything is sent, so a missing file fails the whole
                    // call before any request goes out.
                    var fileStream = new FileStream(fileContent.Item2.ToString(), FileMode.Open, FileAccess.Read);

                    form.Add(new StreamContent(fileStream), fileContent.Item1, fileContent.Item2.Filename());

                }



                var request = new HttpRequestMessage

                {

                    RequestUri = new Uri(url),

                    Method = HttpMethod.Post,

                    Content = form

                };

                ProcessBeforeSendingRequest(request);

                AddCustomHeaders(request, customHeaders);

                // ResponseHeadersRead returns as soon as the headers arrive. The body must be
                // copied before this using disposes the response at method exit, and
                // FromResponseMessage does so by buffering it into memory.
                using var response = await SingleClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

                return await HandleFileResponseError(response);

            } catch (Exception e) {

                Console.WriteLine("[NetworkService.Error] Search error, {0}", e);

                return null;

            }

        }



        /// <summary>
        /// Only 2xx bodies are parsed; other statuses are logged and yield default(T).
        /// </summary>
        private async System.Threading.Tasks.Task<T> HandleSingleEntityError<T>(HttpResponseMessage httpResponseMessage)

        {

            if (httpResponseMessage.IsSuccessStatusCode)

            {

                return SingleEntityResponse<T>.FromJsonStream(await httpResponseMessage.Content.ReadAsStreamAsync()).Entity;

            } else {

                Console.WriteLine("[NetworkService.Error] handleSingleEntity err code: {0}, Content:{1}", httpResponseMessage.StatusCode, httpResponseMessage.Content);

            }

            return default(T);

        }



        private async System.Threading.Tasks.Task<FileResponse> HandleFileResponseError(HttpResponseMessage httpResponseMessage)

        {

            return await FileResponse.FromResponseMessage(httpResponseMessage);

        }

    }

}
