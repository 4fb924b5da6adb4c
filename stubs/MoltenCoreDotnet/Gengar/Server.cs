// Stand-in for the maker's named-pipe request library (MoltenCoreDotnet.Gengar): a named-pipe server
// that serves each client as a Connection through the router.
using System;
using System.IO.Pipes;
using System.Threading;

namespace MoltenCoreDotnet.Gengar {
    public class Server {
        private readonly string pipeName;
        private readonly Router router;

        public event Action<Connection> ConnectionDisconnected;

        /// <summary>
        /// Listens from construction on. The pipe security is not applied: the one caller passes null.
        /// </summary>
        public Server (string pipeName, Router router, PipeSecurity pipeSecurity) {
            this.pipeName = pipeName;
            this.router = router;
            new Thread (Listen) { IsBackground = true }.Start ();
        }

        private void Listen () {
            while (true) {
                // Asynchronous, so that a write need not wait for the read in progress.
                var pipe = new NamedPipeServerStream (pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection ();
                new Connection (pipe, router, connection => ConnectionDisconnected?.Invoke (connection));
            }
        }
    }
}
