/*
 * Maps a method and an api string to a RequestHandler. Register stores handlers in a two-level
 * table keyed first by method. GetHandler tries an exact api match, then treats each stored api as
 * a regular expression.
 */
using System;
using System.Collections.Generic;
using MoltenCoreDotnet.DataStruct;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;

namespace MoltenCoreDotnet.Gengar
{
    public class Router
    {
        public delegate Message RequestHandler(Connection connection, Message request);

        public RequestHandler GetHandler(string api, MethodEnum method)
        {
            if (! this.routerTable.ContainsKey(method)) {
                return null;
            }
            var subMap = this.routerTable[method];
            if (subMap.ContainsKey(api)) {
                return subMap[api];
            }
            // Regex.Match is unanchored, so a key such as "/users/[0-9]+" matches "/users/12" and
            // also "/v1/users/12". The first matching key in the dictionary's enumeration order
            // wins; an invalid pattern is logged and skipped.
            foreach (var kv in subMap) {
                try {
                    var result = Regex.Match(api, kv.Key);
                    if (result.Success) {
                        return kv.Value;
                    }
                } catch (Exception e) {
                    Console.WriteLine("[Gengar.Router.Error] GetHandler err: {0}", e.Message);
                }
            }
            return null;
        }

        private Dictionary<MethodEnum, Dictionary<string, RequestHandler>> routerTable = new Dictionary<MethodEnum, Dictionary<string, RequestHandler>>();

        private void SetRouterTable(string api, MethodEnum method, RequestHandler func)
        {
            if (! this.routerTable.ContainsKey(method)) {
                this.routerTable[method] = new Dictionary<string, RequestHandler>();
            }
            // Registering the same api and method again replaces the handler.
            this.routerTable[method][api] = func;
        }

        public void Register(string api, MethodEnum method, RequestHandler handler)
        {
            this.SetRouterTable(api, method, handler);
        }
    }
}
