// Stand-in for the maker's named-pipe request library (MoltenCoreDotnet.Gengar).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MoltenCoreDotnet.Gengar {
    public class Router {
        public delegate Message Handler (Connection connection, Message request);

        private readonly List<(Regex api, MethodEnum method, Handler handler)> routes = new List<(Regex, MethodEnum, Handler)> ();

        /// <summary>
        /// The pattern is a regular expression that must match the whole api.
        /// </summary>
        public void Register (string apiPattern, MethodEnum method, Handler handler) {
            routes.Add ((new Regex ("^(?:" + apiPattern + ")$"), method, handler));
        }

        internal Message Handle (Connection connection, Message request) {
            foreach (var route in routes) {
                if (route.method == request.Method && route.api.IsMatch (request.Api)) {
                    return route.handler (connection, request);
                }
            }
            return new Message (new Error (404, "no route for " + request.Method + " " + request.Api), "");
        }
    }
}
