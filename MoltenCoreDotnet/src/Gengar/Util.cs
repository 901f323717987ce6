/*
 * Helpers for handling response Messages: they log errors and build delegates that chain a
 * response handler to a body handler and then to typed entity or collection handlers.
 * ToResponseHandler splits a Message into body and error. ToBodyHandler deserializes the body into
 * SingleEntity or QueryCollection before calling the typed handler.
 */
using MoltenCoreDotnet.DataStruct;
using System;
using System.Text.RegularExpressions;

namespace MoltenCoreDotnet.Gengar
{
    public static class Util
    {
        /// <summary>
        /// A missing Error counts as a bad response; code 0 counts as success and prints nothing.
        /// </summary>
        public static void HandleError(Message response)
        {
            if (null == response.Error) {
                Console.WriteLine("Bad response");
                return;
            }
            if (response.Error.Code != 0) {
                Console.WriteLine("Response err: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(response.Error));
            }
        }

        public delegate void ErrorHandler(Error error);
        public delegate void BodyHandler(string body);
        public delegate void EntityHandler<T>(T entity);
        public delegate void QueryCollectionHandler<T>(QueryCollection<T> queryCollection);
        public delegate void ResponseHandler(Message response);

        public static ResponseHandler ToResponseHandler(BodyHandler bodyHandler, ErrorHandler errorHandler)
        {
            return delegate (Message response)
            {
                // Both handlers can run for one response: a non-empty body goes to bodyHandler,
                // and a non-zero error code goes to errorHandler.
                if (null != bodyHandler && null != response.Body && "" != response.Body) {
                    bodyHandler(response.Body);
                }
                if (null != errorHandler && null != response.Error && 0 != response.Error.Code) {
                    errorHandler(response.Error);
                }
            };
        }

        public static BodyHandler ToBodyHandler<T>(EntityHandler<T> entityHandler)
        {
            return delegate (string body)
            {
                if (null != entityHandler && "" != body) {
                    // The body must be a SingleEntity JSON object; only its entity field is passed
                    // on.
                    var entity = Newtonsoft.Json.JsonConvert.DeserializeObject<SingleEntity<T>>(body).Entity;
                    entityHandler(entity);
                }
            };
        }

        public static BodyHandler ToBodyHandler<T>(QueryCollectionHandler<T> queryCollectionHandler)
        {
            return delegate(string body)
            {
                if (null != queryCollectionHandler && "" != body) {
                    var queryCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<QueryCollection<T>>(body);
                    queryCollectionHandler(queryCollection);
                }
            };
        }

        /// <summary>
        /// Returns the segment after the last slash when the api contains a slash followed by a
        /// digit, so "/users/42" gives "42" and "/users" gives an empty string. A null api throws
        /// inside Regex.Match, which is logged and also gives an empty string.
        /// </summary>
        public static string GetEntityIdFromApi(string api)
        {
            try {
                var result = Regex.Match(api, @".*/[0-9]+");
                if (result.Success) {
                    var i = api.LastIndexOf('/');
                    return api.Substring(i+1);
                }
            } catch (Exception e) {
                Console.WriteLine("[GetEntityIdFromApi] err {0}", e.Message);
            }
            return "";
        }
    }
}
