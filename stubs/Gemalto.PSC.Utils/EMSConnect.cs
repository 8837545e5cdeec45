// Stand-in for Gemalto.PSC.Utils, the EMS web-service client library, which can't be had here.
// Only the members that the EntitlementCreation window calls. It makes real HTTP calls: the
// address from emsURL and emsPort, the web-service version in the path of the /ws/ calls, the
// parameters in the query string, the body (when given) as the request's body, and the session
// id from login as a cookie. A server that can't be reached throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Gemalto.PSC.Utils
{
    public class EMSConnectConfig
    {
        public string emsURL;
        public string emsPort;
        public string emsWSVersion;
    }

    public class EMSResponse
    {
        /// <summary>The answer's status name, such as "OK" or "Created".</summary>
        public string serverCode;
        public string serverMessage;
        /// <summary>The id that a Created answer's Location names.</summary>
        public string successLocation;
    }

    public class EMSConnect
    {
        public string EMSSessionId;
        public EMSResponse emsResponse = new EMSResponse();

        public void Get(EMSConnectConfig config, string body, string path, Dictionary<string, string> parameters)
        {
            Send("GET", config, body, path, parameters);
        }

        public void Post(EMSConnectConfig config, string body, string path, Dictionary<string, string> parameters)
        {
            Send("POST", config, body, path, parameters);
        }

        public void Put(EMSConnectConfig config, string body, string path, Dictionary<string, string> parameters)
        {
            Send("PUT", config, body, path, parameters);
        }

        private void Send(string method, EMSConnectConfig config, string body, string path, Dictionary<string, string> parameters)
        {
            if (path.StartsWith("/ws/"))
            {
                path = "/ws/" + config.emsWSVersion + path.Substring(3);
            }
            UriBuilder uri = new UriBuilder(config.emsURL.TrimEnd('/') + path);
            uri.Port = int.Parse(config.emsPort);
            uri.Query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.Uri);
            request.Method = method;
            if (!string.IsNullOrEmpty(EMSSessionId))
            {
                request.Headers[HttpRequestHeader.Cookie] = "JSESSIONID=" + EMSSessionId;
            }
            if (!string.IsNullOrEmpty(body))
            {
                byte[] content = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/xml";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                }
            }
            else if (method != "GET")
            {
                request.ContentLength = 0;
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                emsResponse = new EMSResponse { serverCode = response.StatusCode.ToString(), serverMessage = reader.ReadToEnd() };
                string location = response.Headers[HttpResponseHeader.Location];
                if (location != null)
                {
                    emsResponse.successLocation = Path.GetFileNameWithoutExtension(new Uri(uri.Uri, location).AbsolutePath);
                }
            }
        }
    }
}
