using System;
using System.Net;
namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Holds one request and its result file path. The request stays null until assigned.
    /// </summary>
    public class PostRequestState
    {
        // This class stores the State of the request.
        public WebRequest request;
        public String szFixpackResultFile;

        public PostRequestState()
        {
            request = null;
        }
    }
}
