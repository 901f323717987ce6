/*
 * Turns one named-pipe connection into a two-way request/response channel that carries JSON
 * messages. Each incoming string is handled on a new task. Requests go to the handler the Router
 * holds for their api and method, and the reply is pushed back on the pipe. Responses are matched
 * by id to callbacks that SendRequest stored. The entity helpers at the end build an api path and
 * a body, and SendRequest assigns an increasing id, registers the callback and pushes the request.
 * The wire format, old or new, is fixed once per connection and used in both directions.
 */
using MoltenCoreDotnet.NamedPipeWrapper;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static MoltenCoreDotnet.Gengar.Router;
using static MoltenCoreDotnet.Gengar.Util;

namespace MoltenCoreDotnet.Gengar
{
    public class Connection
    {
        /// <summary>
        /// Null means the format is still undecided. Whichever of StringConvertToMessageObject or
        /// MessageObjectConvertToString runs first sets it, and it is never changed after that.
        /// </summary>
        private bool? isUseOldMessage;
        /// <summary>
        /// Counter for outgoing request ids. The first request gets "1".
        /// </summary>
        private long messageId = 0L;
        public int Id { get; private set; }
        private Router router = new Router();
        /// <summary>
        /// Keyed by request id. SendRequest adds an entry, and it is removed when the matching
        /// response arrives or when the send fails.
        /// </summary>
        private readonly ConcurrentDictionary<string, ResponseHandler> responseHandlerMap = new ConcurrentDictionary<string, ResponseHandler>();
        private NamedPipeConnection<string, string> namedPipeConnection;

        public Connection(NamedPipeConnection<string, string> namedPipeConnection, Router router)
        {
            Id = namedPipeConnection.Id;
            this.namedPipeConnection = namedPipeConnection;
            this.router = router;
        }

        /// <summary>
        /// Returns at once and does the work on a started Task, so several messages can be
        /// processed at the same time and not in arrival order. Exceptions are only logged, so a
        /// message that fails to parse or dispatch gets no reply. Messages that are neither Request
        /// nor Response are ignored.
        /// </summary>
        public void OnReceiveMessage(NamedPipeConnection<string, string> connection, string rawMessage) {
            new Task(() =>{
                try {
                    if (string.IsNullOrEmpty(rawMessage))
                    {
                        Console.WriteLine("[Gengar.Connection.Info] Connection [{0}], OnReceiveMessage ignore null or empty message", Id);
                        return;
                    }

                    Console.WriteLine("[Gengar.Connection.Info] Connection [{0}], OnReceiveMessage, [{1}]", Id, rawMessage);

                    Message msg = StringConvertToMessageObject(rawMessage);
                    if (MessageTypeEnum.Request == msg.Type)
                    {
                        // HandleRequest always returns a response, so every request that parses is
                        // answered. The reply goes out on the connection that delivered the
                        // request.
                        Message response = HandleRequest(msg);

                        string responseStr = MessageObjectConvertToString(response);
                        Console.WriteLine("[Gengar.Connection.Info] Connection [{0}] SendMessage, [{1}]", Id, responseStr);
                        connection.PushMessage(responseStr);
                    }
                    else if (MessageTypeEnum.Response == msg.Type)
                    {
                        HandleResponse(msg);
                    }
                } catch (Exception e) {
                    Console.WriteLine("[Gengar.Connection.Error] Connection [{0}], OnReceiveMessage error, [{1}]", Id, e.Message);
                }
            }).Start();
        }
        
        private Message StringConvertToMessageObject(string rawMessage) {
            // Only the first parsed message decides the format for the whole connection.
            if (null == isUseOldMessage) {
                isUseOldMessage = IsUseOldMessage(rawMessage);
            }
            
            if (((bool)isUseOldMessage)) {
                return JsonConvert.DeserializeObject<OldMessage>(rawMessage).ToNewMessage();
            }
            return JsonConvert.DeserializeObject<Message>(rawMessage);
        }

        private bool IsUseOldMessage(string str) {
            // Any occurrence of the text "REQUEST", even inside a body, marks the new format. If
            // the first message received is a response without that text, the connection parses
            // and sends in the old format from then on.
            bool isNewType = Regex.Match(str, "REQUEST").Success;
            if (isNewType) {
                return false;
            }
            Console.WriteLine("[Gengar.Connection.Info] Connection [{0}] use old type Message", Id);
            return true;
        }

        private string MessageObjectConvertToString(Message newMessage) {
            // If this side sends before it has received anything, the new format is fixed, and
            // later incoming messages are parsed as new too.
            if (null == isUseOldMessage) {
                isUseOldMessage = false;
            }

            if (((bool)isUseOldMessage)) {
                return JsonConvert.SerializeObject(OldMessage.FromNewMessage(newMessage));
            }
            return JsonConvert.SerializeObject(newMessage);
        }

        private string GetIncrementMessageId()
        {
            // Interlocked gives concurrent senders distinct ids: 1, 2, 3 and so on, as strings.
            return Interlocked.Increment(ref messageId).ToString();
        }

        /// <summary>
        /// Builds the reply for one request. An unregistered api and method gives error 404. The
        /// handler's result, or an error, is then stamped with the request's id, api and method so
        /// the peer can match it.
        /// </summary>
        private Message HandleRequest(Message request)
        {
            Message response = new Message(null, "");

            RequestHandler handler = router.GetHandler(request.Api, request.Method);
            if (null == handler)
            {
                string errorMsg = string.Format("Not register this api [{0}], method [{1}]", request.Api, request.Method);
                Console.WriteLine(errorMsg);
                response.Error = new Error(404, errorMsg);
            }
            else
            {
                // A handler that throws or gives no reply is answered with error 500, so the
                // peer's callback still fires.
                try
                {
                    response = handler(this, request) ?? new Message(new Error(500, "No reply from the handler"), "");
                }
                catch (Exception e)
                {
                    response.Error = new Error(500, e.Message);
                }
            }

            // These fields are set after the handler runs, so they overwrite whatever the handler
            // put in them.
            response.Id = request.Id;
            response.Type = MessageTypeEnum.Response;

            response.Api = request.Api;
            response.Method = request.Method;

            return response;
        }

        private void HandleResponse(Message response)
        {
            ResponseHandler promise;

            // TryRemove lets each callback run at most once. A duplicate or unknown id is logged
            // and dropped.
            if (!responseHandlerMap.TryRemove(response.Id, out promise))
            {
                Console.WriteLine("[Gengar.Connection.Error] subjectMap does not contain such id [{0}]", response.Id);
                return;
            }

            HandleError(response);
            promise(response);
        }

        /// <summary>
        /// Failures before the push reach errorHandler with code 600. A broken pipe is checked
        /// first, so it uses up no id and registers no callback. If TryAdd fails, nothing is sent
        /// and neither handler is called.
        /// </summary>
        private void SendRequest(string api, MethodEnum method, string body, BodyHandler bodyHandler, ErrorHandler errorHandler)
        {
            string messageId = null;
            try {
                if (!namedPipeConnection.IsConnected)
                {
                    string warnStr = string.Format("Connection [{0}] is boken.", namedPipeConnection.Id);
                    Console.WriteLine("[Gengar.Connection.Error] [{0}]", warnStr);
                    errorHandler?.Invoke(new Error(600, warnStr));
                    return;
                }
                
                // The callback is registered before the push, so a reply that arrives quickly
                // still finds it.
                messageId = GetIncrementMessageId();
                Message request = new Message(messageId, MessageTypeEnum.Request, api, method, null, body);
                if (!responseHandlerMap.TryAdd(messageId, Util.ToResponseHandler(bodyHandler, errorHandler)))
                {
                    Console.WriteLine("[Gengar.Connection.Error] Try add responseHandlerMap failed, messageId is [{0}]", messageId);
                    return;
                }

                string requestStr = MessageObjectConvertToString(request);
                namedPipeConnection.PushMessage(requestStr);
                Console.WriteLine("[Gengar.Connection.Info] Connection SendMessage, [{0}]", requestStr);
            }
            catch (Exception e)
            {
                string errorMsg = string.Format("Connection [{0}] send error, [{1}]", namedPipeConnection.Id, e.Message);
                Console.WriteLine("[Gengar.Connection.Error] [{0}]", errorMsg);
                // The callback was registered for a request that never left, so it is dropped.
                if (null != messageId) {
                    responseHandlerMap.TryRemove(messageId, out ResponseHandler _);
                }
                errorHandler?.Invoke(new Error(600, errorMsg));
            }
        }

        /// <summary>
        /// The api is entityUrl, '/' and entityId, so "users" and "42" give "users/42", sent as a
        /// GET with an empty body. The result arrives later through entityHandler, not as a return
        /// value.
        /// </summary>
        public void GetOne<T>(string entityUrl, string entityId, EntityHandler<T> entityHandler, ErrorHandler errorHandler = null)
        {
            string combineApi = entityUrl + '/' + entityId;
            SendRequest(combineApi, MethodEnum.Get, "", ToBodyHandler(entityHandler), errorHandler) ;
        }

        public void Create<T>(string entityUrl, T entity, EntityHandler<T> entityHandler, ErrorHandler errorHandler = null)
        {
            // The entity is wrapped in SingleEntity before it is serialized, and it is posted to
            // entityUrl itself.
            SendRequest(entityUrl ,MethodEnum.Post, JsonConvert.SerializeObject(new SingleEntity<T>(entity)), ToBodyHandler(entityHandler), errorHandler);
        }

        public void Update<T>(string entityUrl, string entityId, T entity, EntityHandler<T> entityHandler, ErrorHandler errorHandler = null)
        {
            string combineApi = entityUrl + '/' + entityId;
            // Same path as GetOne, sent as PATCH with the wrapped entity.
            SendRequest(combineApi, MethodEnum.Patch, JsonConvert.SerializeObject(new SingleEntity<T>(entity)), ToBodyHandler(entityHandler), errorHandler);
        }

        public void Delete<T>(string entityUrl, string entityId, EntityHandler<T> entityHandler, ErrorHandler errorHandler = null)
        {
            string combineApi = entityUrl + '/' + entityId;
            SendRequest(combineApi, MethodEnum.Delete, "", ToBodyHandler(entityHandler), errorHandler);
        }

        public void GetAll<T>(string entityUrl, QueryCollectionHandler<T> queryCollectionHandler, ErrorHandler errorHandler = null)
        {
            // "users" becomes "users/_all", fetched with GET.
            string combineApi = entityUrl + "/_all";
            SendRequest(combineApi, MethodEnum.Get, "", ToBodyHandler(queryCollectionHandler), errorHandler);
        }

        public void CustomQuery<T1, T2>(string entityUrl, T1 query, QueryCollectionHandler<T2> queryCollectionHandler , ErrorHandler errorHandler = null)
        {
            // The query is wrapped in SingleQuery and posted to entityUrl. The query type T1 and
            // the result element type T2 are independent.
            SendRequest(entityUrl, MethodEnum.Post, JsonConvert.SerializeObject(new SingleQuery<T1>(query)), ToBodyHandler(queryCollectionHandler) ,errorHandler);
        }
    }
}
