// Stand-in for the entitlement management server (EMS), which can't be had here. It serves on
// 127.0.0.1, under /ems/, only the calls that the tool's windows make: REST v5 (JSON) for
// ConnectEMS, web services v4_2 (XML) for EntitlementCreation. The entitlements come from
// the data file named at its start; activations are kept in memory while it runs. The licence keys
// it issues are its own made-up text and unlock nothing. Tickets are in the format written at the
// top of stubs/Licensing/Licensing.cs.
//   start: mono EmsServer.exe <port> <entitlements.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EmsServer
{
    public class Entitlement
    {
        public string eId, entId, customerName, customerIdentifier, pkId, itemId, licenseType, lockCriteria;
        public int quantity;
        public string[] features;
    }

    public class Activation
    {
        public string aId, rid, state = "ACTIVATED";
        public Entitlement entitlement;
        public string[] keys;
        public byte[] permissionTicket;
    }

    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<Entitlement> entitlements;
        public readonly List<Activation> activations = new List<Activation>();
        private readonly Dictionary<string, Entitlement> sessions = new Dictionary<string, Entitlement>();

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("EMS stand-in listening on http://127.0.0.1:" + args[0] + "/ems/");
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port, string dataFile)
        {
            entitlements = JsonConvert.DeserializeObject<List<Entitlement>>(File.ReadAllText(dataFile));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, "text/plain", e.ToString());
                }
            }
        }

        /// <summary>Creates an activation for the lock code while the entitlement's quantity lasts; null when used up.</summary>
        public Activation Activate(Entitlement entitlement, string lockCode)
        {
            if (Used(entitlement) >= entitlement.quantity)
            {
                return null;
            }
            var activation = new Activation { aId = Guid.NewGuid().ToString(), entitlement = entitlement };
            activation.keys = entitlement.features.Select(feature => feature + " " + Digest(feature + "|" + lockCode + "|" + activation.aId)).ToArray();
            activations.Add(activation);
            return activation;
        }

        /// <summary>The entitlement that the request's session, from loginByEID, is for; null without one.</summary>
        private Entitlement Session(HttpListenerRequest request)
        {
            Cookie cookie = request.Cookies["JSESSIONID"];
            Entitlement entitlement = null;
            return cookie != null && sessions.TryGetValue(cookie.Value, out entitlement) ? entitlement : null;
        }

        private static XElement Answer(string stat, params XElement[] items)
        {
            return new XElement("EMSResponse", new XElement("stat", stat), items);
        }

        private int Used(Entitlement entitlement)
        {
            return activations.Count(a => a.entitlement == entitlement && a.state == "ACTIVATED");
        }

        private static string Digest(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        private Entitlement Find(string eId)
        {
            return entitlements.FirstOrDefault(e => e.eId == eId);
        }

        /// <summary>The entitlement's activation that is still activated, or null.</summary>
        private Activation Activated(Entitlement entitlement, string aId)
        {
            return activations.FirstOrDefault(a => a.aId == aId && a.entitlement == entitlement && a.state == "ACTIVATED");
        }

        private static string IssuePermissionTicket(Activation activation)
        {
            activation.permissionTicket = Stubs.Tickets.Permission(activation.aId, Guid.NewGuid().ToString("N"));
            return "#" + SMUtils.ByteToIntString(activation.permissionTicket) + "#";
        }

        /// <summary>Revokes the activation when the ticket is the one computed from its permission ticket.</summary>
        private static bool Revoke(Activation activation, string revocationTicket)
        {
            try
            {
                if (activation.permissionTicket == null || !SMUtils.IntStringToByte(revocationTicket).SequenceEqual(Stubs.Tickets.Revocation(activation.permissionTicket)))
                {
                    return false;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentNullException)
            {
                return false;
            }
            activation.state = "REVOKED";
            return true;
        }

        /// <summary>The entitlement whose ID is the Basic authorization's password.</summary>
        private Entitlement BasicAuthorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic "))
            {
                return null;
            }
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            return Find(credentials.Substring(credentials.IndexOf(':') + 1));
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            Entitlement session = Session(request);
            Match match;

            if ((match = Regex.Match(route, "^GET /ems/api/v5/entitlements/eId=(.+)$")).Success)
            {
                Entitlement e = Find(match.Groups[1].Value);
                if (e == null)
                {
                    Json(context, 404, new { error = "Entitlement not found: " + match.Groups[1].Value });
                    return;
                }
                Json(context, 200, new { entitlement = new {
                    eId = e.eId,
                    customer = new { name = e.customerName },
                    productKeys = new { productKey = new[] { new {
                        pkId = e.pkId,
                        id = e.customerIdentifier,
                        item = new { itemProduct = new { itemProductFeatures = new { itemProductFeature = e.features.Select(feature => new {
                            featureName = feature,
                            itemFeatureLicenseModel = new { attributes = new { attribute = new[] { new { name = "LICENSE_TYPE", value = e.licenseType } } } } }) } } },
                        activationAttributes = new { activationAttribute = new[] { new { name = "PRIMARY_1_CRITERIA", value = e.lockCriteria } } } } } } } });
            }
            else if (route == "POST /ems/api/v5/activations/bulkActivate")
            {
                JObject json = JObject.Parse(body);
                Entitlement e = BasicAuthorized(request);
                if (e == null || e.pkId != (string)json.SelectToken("activation.composite.productKey.pkId"))
                {
                    Json(context, 404, new { error = "Product key not found for this entitlement" });
                    return;
                }
                Activation a = Activate(e, (string)json.SelectToken("activation.additional.obtypLicensing.activationAttributeCollection.value"));
                if (a == null)
                {
                    Json(context, 409, new { error = "No quantity left on entitlement " + e.eId });
                    return;
                }
                Json(context, 200, new { activations = new { activation = new[] { new {
                    aId = a.aId, state = a.state, licenseKeys = new { licenseKey = a.keys.Select(k => new { key = k }) } } } } });
            }
            else if (route == "GET /ems/api/v5/activations")
            {
                Entitlement e = BasicAuthorized(request);
                if (e == null)
                {
                    Json(context, 401, new { error = "Unknown entitlement" });
                    return;
                }
                Json(context, 200, new { activations = new { activation = activations.Where(a => a.entitlement == e).Select(a => new { aId = a.aId, state = a.state }) } });
            }
            else if ((match = Regex.Match(route, "^POST /ems/api/v5/activations/aId=([^/]+)/(generatePermissionTickets|submitRevokeProofs)$")).Success)
            {
                Activation a = Activated(BasicAuthorized(request), match.Groups[1].Value);
                if (a == null)
                {
                    Json(context, 404, new { error = "No activated activation " + match.Groups[1].Value + " on this entitlement" });
                }
                else if (match.Groups[2].Value == "generatePermissionTickets")
                {
                    Json(context, 200, new { revocation = new { permissionTickets = new { permissionTicket = IssuePermissionTicket(a) } } });
                }
                else if (Revoke(a, (string)JObject.Parse(body).SelectToken("revocationProofs.revocationProof.revocationToken")))
                {
                    Json(context, 200, new { activation = new { aId = a.aId, state = a.state } });
                }
                else
                {
                    Json(context, 400, new { error = "The revocation proof does not answer the permission ticket of activation " + a.aId });
                }
            }
            else if (route == "POST /ems/loginByEID.xml")
            {
                Entitlement e = Find(request.QueryString["eid"]);
                if (e == null)
                {
                    Xml(context, 200, Answer("failed", new XElement("message", "Unknown entitlement")));
                    return;
                }
                string sessionId = Guid.NewGuid().ToString("N");
                sessions[sessionId] = e;
                Xml(context, 200, Answer("ok", new XElement("sessionId", sessionId), new XElement("entId", e.entId)));
            }
            else if (route == "POST /ems/createRevocationRequest.xml")
            {
                Activation a = Activated(session, request.QueryString["aid"]);
                if (a == null)
                {
                    Xml(context, 200, Answer("failed", new XElement("message", "No activated activation " + request.QueryString["aid"] + " in this session")));
                    return;
                }
                string ticket = IssuePermissionTicket(a);
                a.rid = Guid.NewGuid().ToString();
                Xml(context, 200, Answer("ok", new XElement("permissionTicket", ticket), new XElement("rid", a.rid)));
            }
            else if (route == "POST /ems/uploadRevocationOutput.xml")
            {
                Activation a = activations.FirstOrDefault(x => x.rid == request.QueryString["rid"] && x.entitlement == session && x.state == "ACTIVATED");
                if (a == null || !Revoke(a, request.QueryString["revokeTicket"]))
                {
                    Xml(context, 200, Answer("failed", new XElement("message", "The revocation ticket does not answer revocation request " + request.QueryString["rid"])));
                    return;
                }
                Xml(context, 200, Answer("ok"));
            }
            else if (route.Contains(" /ems/ws/v4_2/") && session == null)
            {
                Xml(context, 401, new XElement("error", "Log in first"));
            }
            else if ((match = Regex.Match(route, "^GET /ems/ws/v4_2/entitlement/(.+)\\.ws$")).Success)
            {
                Entitlement e = session;
                if (e.entId != match.Groups[1].Value)
                {
                    Xml(context, 404, new XElement("error", "Entitlement not found: " + match.Groups[1].Value));
                    return;
                }
                Xml(context, 200, new XElement("entitlement",
                    new XElement("customerIdentifier", new XElement("custIdentifier", e.customerIdentifier)),
                    new XElement("productKey",
                        new XElement("pkId", e.pkId),
                        new XElement("Item",
                            new XElement("ItemId", e.itemId),
                            new XElement("availableQuantity", e.quantity - Used(e)),
                            new XElement("product", e.features.Select(feature => new XElement("feature",
                                new XElement("featureName", feature),
                                new XElement("licenseModel", new XElement("attribute", new XElement("Name", "LICENSE_TYPE"), new XElement("value", e.licenseType)))))),
                            new XElement("activationAttributes", new XElement("attributeGroup",
                                new XElement("attribute", new XElement("attributeName", "PRIMARY_1_CRITERIA"), new XElement("attributeValue", e.lockCriteria))))))));
            }
            else if (route == "PUT /ems/ws/v4_2/activation.ws")
            {
                Entitlement e = session;
                XElement lineItem = XElement.Parse(body).Element("userInput").Element("lineItem");
                XElement identifier = lineItem.Element("lineItemIdentifier");
                if ((string)identifier.Element("lineItemId") != e.itemId || (string)identifier.Element("productKey") != e.pkId)
                {
                    Xml(context, 400, new XElement("error", "Line item not found on this entitlement"));
                    return;
                }
                Activation a = Activate(e, lineItem.Descendants("attribute")
                    .Where(attribute => (string)attribute.Element("attributeName") == "PRIMARY_1_INFO")
                    .Select(attribute => (string)attribute.Element("attributeValue")).FirstOrDefault());
                if (a == null)
                {
                    Xml(context, 409, new XElement("error", "No quantity left on entitlement " + e.eId));
                    return;
                }
                context.Response.AddHeader("Location", "/ems/ws/v4_2/activation/" + a.aId + ".ws");
                Xml(context, 201, new XElement("groupActivation", new XElement("aid", a.aId)));
            }
            else if ((match = Regex.Match(route, "^GET /ems/ws/v4_2/activation/(.+)\\.ws$")).Success)
            {
                Activation a = activations.FirstOrDefault(x => x.aId == match.Groups[1].Value && x.entitlement == session);
                if (a == null)
                {
                    Xml(context, 404, new XElement("error", "Activation not found: " + match.Groups[1].Value));
                    return;
                }
                Xml(context, 200, new XElement("groupActivation",
                    new XElement("licenseKeyInfo", a.keys.Select(key => new XElement("licenseKey", key))),
                    new XElement("userInput", new XElement("lineItem", new XElement("aid", a.aId)))));
            }
            else
            {
                Reply(context, 404, "text/plain", "No such call: " + route);
            }
        }

        private static void Json(HttpListenerContext context, int status, object answer)
        {
            Reply(context, status, "application/json", JsonConvert.SerializeObject(answer));
        }

        private static void Xml(HttpListenerContext context, int status, XElement answer)
        {
            Reply(context, status, "application/xml", answer.ToString());
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] content = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }
    }
}
