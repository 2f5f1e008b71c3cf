using System;
using System.Net;

namespace Nokia.MILEDEX.UpdateLib
{
    public class WebClientAsyncFixed : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast requires an http or https address; any other scheme makes this cast throw
            // InvalidCastException.
            HttpWebRequest req = (HttpWebRequest)base.GetWebRequest(address);
            req.KeepAlive = false; //We have single-request and few pointed servers to contact so no real need to use keep-alive
            req.ProtocolVersion = System.Net.HttpVersion.Version11; //.NET 1.1 didn't support keep-alive, but the IIS server we request data from might be configured to use or not use keep-alive based on the version
            req.UserAgent = "Nokia Ovi Suite Update Manager";
            req.Timeout = 300000; //5 min
            req.ReadWriteTimeout = 300000; //5 min
            return req;
        }
    }
}
