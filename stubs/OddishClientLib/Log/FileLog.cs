// Stand-in for the maker's client library (OddishClientLib.Log): Console output goes to a log file.
using System;
using System.IO;

namespace OddishClientLib.Log {
    public class FileLog {
        private TextWriter originalOut;
        private StreamWriter writer;

        public void Open (string fileName) {
            writer = new StreamWriter (fileName, true) { AutoFlush = true };
            originalOut = Console.Out;
            Console.SetOut (TextWriter.Synchronized (writer));
        }

        public void Close () {
            Console.SetOut (originalOut);
            writer.Close ();
        }
    }
}
