// Stand-in for the maker's client library (OddishClientLib.Database): where the client keeps its data.
using System.Collections.Generic;

namespace OddishClientLib.Database {
    public static class Dir {
        /// <summary>
        /// The client's data folders: by default Oddish/data beside the exe's folder.
        /// </summary>
        public static List<OddishPath> All { get; set; } = new List<OddishPath> { OddishPath.ExeDir ().Parent ().Join ("Oddish", "data") };
    }
}
