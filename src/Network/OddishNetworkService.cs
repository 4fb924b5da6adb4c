/*
 * Provides one shared NetworkService instance, created lazily on first access, whose request and
 * response hooks do nothing.
 */
using System.Net.Http;
using OddishClientLib.Http;

namespace OddishClientUpdater.Network
{
    class OddishNetworkService : NetworkService
    {
        private static OddishNetworkService instance;

        public static OddishNetworkService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new OddishNetworkService();
                }

                return instance;
            }
        }

        /// <summary>
        /// Both hooks are empty, so requests and responses pass through unchanged.
        /// </summary>
        protected override void ProcessAfterReceivedResponse(HttpResponseMessage response, byte[] responseBody)
        {
        }

        protected override void ProcessBeforeSendingRequest(HttpRequestMessage request)
        {
        }
    }
}
