using System;
using System.Net.NetworkInformation;

namespace ManagedNativeUtilities
{
    /// <summary>
    /// Network connectivity check shared by NetWorkStatus. It holds nothing between calls, so
    /// Release has nothing to free.
    /// </summary>
    public class NetworkUtility
    {
        private static NetworkUtility _instance = null;
        private static object _pInstanceLock = new object();

        public static NetworkUtility Instance
        {
            get
            {
                lock (_pInstanceLock)
                {
                    if (_instance == null)
                        _instance = new NetworkUtility();
                }
                return _instance;
            }
        }

        public bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public void Release()
        {
        }
    }
}
