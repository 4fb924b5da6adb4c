// Stand-in for the maker's named-pipe request library (MoltenCoreDotnet.Gengar).
namespace MoltenCoreDotnet.Gengar {
    public static class Util {
        /// <summary>
        /// Receives the reply to a request: its error and the entity of its body (default when empty).
        /// </summary>
        public delegate void EntityHandler<T> (Error error, T entity);

        public static string GetEntityIdFromApi (string api) {
            return api.Substring (api.LastIndexOf ('/') + 1);
        }
    }
}
