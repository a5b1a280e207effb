// A stand-in for the Service Management REST API (x-ms-version 2009-10-01), for running the program
// and its tests where the real management endpoint can't be reached. It is not the real service: it
// keeps its state in memory, the hosted services read from the services file and the deployments
// that the requests create and change, and computes every answer from that state. Over http it does
// not check the client certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace ManagementService
{
    public class ManagementServer
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/windowsazure";
        private static readonly string[] Slots = { "Production", "Staging" };

        private HttpListener listener;
        private string prefix;
        private string basePath;
        private string subscriptionID;
        private List<HostedService> services = new List<HostedService>();
        // every request id given out is a succeeded operation
        private List<string> operations = new List<string>();

        #region State

        private class HostedService
        {
            public string Name;
            public string Label;
            public string Description;
            public string Location;
            public string AffinityGroup;
            public Dictionary<string, Deployment> Deployments = new Dictionary<string, Deployment>();
        }

        /// <summary>
        /// Label and Configuration are kept base64-encoded, as the client sends them.
        /// </summary>
        private class Deployment
        {
            public string Name;
            public string PrivateID;
            public string Status;
            public string Label;
            public string Configuration;
            public string PackageUrl;
        }

        /// <summary>
        /// An error answer: the status code and the Code and Message of its Error element.
        /// </summary>
        private class Refusal : Exception
        {
            public int Status;
            public string Code;

            public Refusal(int Status, string Code, string Message) : base(Message)
            {
                this.Status = Status;
                this.Code = Code;
            }
        }

        #endregion

        /// <param name="Prefix">HttpListener prefix, such as http://127.0.0.1:8080/</param>
        /// <param name="SubscriptionID">the only subscription id that is answered</param>
        /// <param name="ServicesFile">HostedServices XML with plain-text labels</param>
        public ManagementServer(string Prefix, string SubscriptionID, string ServicesFile)
        {
            prefix = Prefix;
            basePath = Prefix.Substring(Prefix.IndexOf('/', Prefix.IndexOf("://") + 3));
            subscriptionID = SubscriptionID;

            foreach (XElement e in XElement.Load(ServicesFile).Elements("HostedService"))
            {
                services.Add(new HostedService
                {
                    Name = (string)e.Element("ServiceName"),
                    Label = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)e.Element("Label") ?? "")),
                    Description = (string)e.Element("Description"),
                    Location = (string)e.Element("Location"),
                    AffinityGroup = (string)e.Element("AffinityGroup")
                });
            }

            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
        }

        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Answers one request at a time, so the state needs no lock. An accepted change answers 202
        /// with a new x-ms-request-id.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                string requestID = null;
                XElement body;
                try
                {
                    body = Answer(context.Request);
                    if (body == null)
                    {
                        status = 202;
                        requestID = Guid.NewGuid().ToString("N");
                        // The id counts as finished at once; the real service's operation status
                        // can read InProgress until the operation ends, then Succeeded or Failed.
                        operations.Add(requestID);
                    }
                }
                catch (Refusal r)
                {
                    status = r.Status;
                    body = Error(r.Code, r.Message);
                }
                catch (XmlException ex)
                {
                    status = 400;
                    body = Error("InvalidXmlRequest", ex.Message);
                }
                catch (Exception ex)
                {
                    status = 500;
                    body = Error("InternalError", ex.Message);
                }

                HttpListenerResponse response = context.Response;
                byte[] bytes = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body.ToString(SaveOptions.DisableFormatting));
                response.StatusCode = status;
                // Only accepted changes get a request id here; the real service puts
                // x-ms-request-id on every answer, reads and errors included.
                if (requestID != null)
                {
                    response.Headers.Add("x-ms-request-id", requestID);
                }
                response.ContentType = "application/xml";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }

        /// <summary>
        /// Returns the XML of a 200 answer, or null for an accepted change.
        /// </summary>
        private XElement Answer(HttpListenerRequest request)
        {
            // Any value of the header passes here; the real service also refuses a version it does
            // not support, with the same error code.
            if (request.Headers["x-ms-version"] == null)
            {
                throw new Refusal(400, "MissingOrIncorrectVersionHeader", "The x-ms-version header is missing.");
            }

            string method = request.HttpMethod;
            string[] path = request.Url.AbsolutePath.Substring(basePath.Length)
                                   .Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (path.Length == 0 || path[0] != subscriptionID)
            {
                throw new Refusal(403, "ForbiddenError", "The certificate is not registered for this subscription.");
            }

            // {sub}/operations/{request-id}
            if (path.Length == 3 && path[1] == "operations" && method == "GET")
            {
                if (!operations.Contains(path[2]))
                {
                    throw new Refusal(404, "ResourceNotFound", "No operation has this request id.");
                }
                return new XElement(ns + "Operation",
                                    new XElement(ns + "ID", path[2]),
                                    new XElement(ns + "Status", "Succeeded"),
                                    new XElement(ns + "HttpStatusCode", 200));
            }

            if (path.Length < 3 || path[1] != "services" || path[2] != "hostedservices")
            {
                throw new Refusal(404, "ResourceNotFound", "The resource does not exist.");
            }

            // {sub}/services/hostedservices
            if (path.Length == 3 && method == "GET")
            {
                return new XElement(ns + "HostedServices",
                                    services.Select(s => new XElement(ns + "HostedService",
                                                                      new XElement(ns + "Url", ServiceUrl(s)),
                                                                      new XElement(ns + "ServiceName", s.Name))));
            }

            HostedService service = path.Length > 3 ? services.Find(s => s.Name == path[3]) : null;
            if (service == null)
            {
                throw new Refusal(404, "ResourceNotFound", "The hosted service does not exist.");
            }

            // {sub}/services/hostedservices/{service}
            if (path.Length == 4 && method == "GET")
            {
                return ServiceXml(service, request.QueryString["embed-detail"] == "true");
            }
            if (path.Length == 4 && method == "POST")
            {
                Swap(service, XElement.Load(request.InputStream));
                return null;
            }

            // {sub}/services/hostedservices/{service}/deploymentslots/{slot}
            if (path.Length == 6 && path[4] == "deploymentslots")
            {
                string slot = Array.Find(Slots, s => s.Equals(path[5], StringComparison.OrdinalIgnoreCase));
                if (slot == null)
                {
                    throw new Refusal(400, "BadRequest", "The deployment slot must be Production or Staging.");
                }

                Deployment deployment;
                service.Deployments.TryGetValue(slot, out deployment);
                string comp = request.QueryString["comp"];

                if (method == "POST" && comp == null)
                {
                    Create(service, slot, deployment, XElement.Load(request.InputStream));
                    return null;
                }
                if (deployment == null)
                {
                    throw new Refusal(404, "ResourceNotFound", "No deployment is in the " + slot + " slot.");
                }
                if (method == "GET" && comp == null)
                {
                    return DeploymentXml(service, slot, deployment);
                }
                if (method == "DELETE" && comp == null)
                {
                    service.Deployments.Remove(slot);
                    return null;
                }
                if (method == "POST")
                {
                    Change(deployment, comp, XElement.Load(request.InputStream));
                    return null;
                }
            }

            throw new Refusal(404, "ResourceNotFound", "The resource does not exist.");
        }

        #region Changes

        private void Create(HostedService service, string slot, Deployment deployment, XElement body)
        {
            if (deployment != null)
            {
                throw new Refusal(409, "ConflictError", "The " + slot + " slot already holds a deployment.");
            }

            // Only the configuration is checked here; the real service also fetches the package at
            // PackageUrl and rejects one that does not fit the configuration.
            service.Deployments[slot] = new Deployment
            {
                Configuration = Configuration(body),
                Name = Field(body, "Name"),
                PackageUrl = Field(body, "PackageUrl"),
                Label = Field(body, "Label"),
                Status = "Suspended",
                PrivateID = Guid.NewGuid().ToString("N")
            };
        }

        /// <summary>
        /// ?comp=config, ?comp=status and ?comp=upgrade, which refuses a RoleToUpgrade that the
        /// deployment lacks
        /// </summary>
        private void Change(Deployment deployment, string comp, XElement body)
        {
            switch (comp)
            {
                case "config":
                    deployment.Configuration = Configuration(body);
                    break;

                case "status":
                    string status = Field(body, "Status");
                    if (status != "Running" && status != "Suspended")
                    {
                        throw new Refusal(400, "BadRequest", "The status must be Running or Suspended.");
                    }
                    // The status changes at once; the real service first passes through transition
                    // states such as Starting or Suspending.
                    deployment.Status = status;
                    break;

                // The Mode element is not read and the change lands at once; the real service
                // upgrades over time, and in Manual mode stops after each upgrade domain until
                // told to go on.
                case "upgrade":
                    string role = Field(body, "RoleToUpgrade");
                    if (!string.IsNullOrEmpty(role) && !Roles(deployment.Configuration).Any(r => r.Key == role))
                    {
                        throw new Refusal(400, "BadRequest", "The deployment has no role named " + role + ".");
                    }
                    deployment.Configuration = Configuration(body);
                    deployment.PackageUrl = Field(body, "PackageUrl");
                    deployment.Label = Field(body, "Label");
                    break;

                default:
                    throw new Refusal(400, "BadRequest", "Unknown operation.");
            }
        }

        /// <summary>
        /// Production and SourceDeployment must name the deployments in the two slots; they then
        /// change slots.
        /// </summary>
        private void Swap(HostedService service, XElement body)
        {
            Deployment production;
            Deployment staging;
            service.Deployments.TryGetValue("Production", out production);
            service.Deployments.TryGetValue("Staging", out staging);
            if (production == null || staging == null ||
                production.Name != Field(body, "Production") || staging.Name != Field(body, "SourceDeployment"))
            {
                throw new Refusal(400, "BadRequest", "Production and SourceDeployment must name the deployments in the Production and Staging slots.");
            }

            service.Deployments["Production"] = staging;
            service.Deployments["Staging"] = production;
        }

        private static string Field(XElement body, string name)
        {
            return (string)body.Element(ns + name);
        }

        /// <summary>
        /// The body's base64 Configuration, refused unless it is a service configuration.
        /// </summary>
        private static string Configuration(XElement body)
        {
            string configuration = Field(body, "Configuration");
            if (Roles(configuration) == null)
            {
                throw new Refusal(400, "InvalidConfiguration", "The configuration is not a service configuration.");
            }
            return configuration;
        }

        /// <summary>
        /// Each Role of a base64 .cscfg with its Instances count, or null when it is not such XML.
        /// </summary>
        private static List<KeyValuePair<string, int>> Roles(string configuration)
        {
            try
            {
                XElement root = XElement.Load(new MemoryStream(Convert.FromBase64String(configuration)));
                List<KeyValuePair<string, int>> roles = new List<KeyValuePair<string, int>>();
                foreach (XElement role in root.Elements().Where(e => e.Name.LocalName == "Role"))
                {
                    XElement instances = role.Elements().First(e => e.Name.LocalName == "Instances");
                    roles.Add(new KeyValuePair<string, int>(role.Attribute("name").Value, (int)instances.Attribute("count")));
                }
                return root.Name.LocalName == "ServiceConfiguration" && roles.Count > 0 ? roles : null;
            }
            catch (Exception)
            {
                // not base64, not XML, or a Role without its name or Instances count
                return null;
            }
        }

        #endregion

        #region Answers

        private string ServiceUrl(HostedService service)
        {
            return prefix + subscriptionID + "/services/hostedservices/" + service.Name;
        }

        private XElement ServiceXml(HostedService service, bool embedDetail)
        {
            XElement answer = new XElement(ns + "HostedService",
                                           new XElement(ns + "Url", ServiceUrl(service)),
                                           new XElement(ns + "ServiceName", service.Name),
                                           new XElement(ns + "HostedServiceProperties",
                                                        new XElement(ns + "Description", service.Description),
                                                        new XElement(ns + "Location", service.Location),
                                                        new XElement(ns + "AffinityGroup", service.AffinityGroup),
                                                        new XElement(ns + "Label", service.Label)));
            if (embedDetail)
            {
                answer.Add(new XElement(ns + "Deployments",
                                        Slots.Where(s => service.Deployments.ContainsKey(s))
                                             .Select(s => DeploymentXml(service, s, service.Deployments[s]))));
            }
            return answer;
        }

        /// <summary>
        /// The production deployment answers at the service's address, the staging one at its
        /// private id's.
        /// </summary>
        private XElement DeploymentXml(HostedService service, string slot, Deployment deployment)
        {
            XElement roleInstances = new XElement(ns + "RoleInstanceList");
            foreach (KeyValuePair<string, int> role in Roles(deployment.Configuration))
            {
                for (int i = 0; i < role.Value; i++)
                {
                    roleInstances.Add(new XElement(ns + "RoleInstance",
                                                   new XElement(ns + "RoleName", role.Key),
                                                   new XElement(ns + "InstanceName", role.Key + "_IN_" + i),
                                                   new XElement(ns + "InstanceStatus", deployment.Status == "Running" ? "Ready" : "Stopped")));
                }
            }

            string host = slot == "Production" ? service.Name : deployment.PrivateID;
            return new XElement(ns + "Deployment",
                                new XElement(ns + "Name", deployment.Name),
                                new XElement(ns + "DeploymentSlot", slot),
                                new XElement(ns + "PrivateID", deployment.PrivateID),
                                new XElement(ns + "Status", deployment.Status),
                                new XElement(ns + "Label", deployment.Label),
                                new XElement(ns + "Url", "http://" + host + ".cloudapp.example/"),
                                new XElement(ns + "Configuration", deployment.Configuration),
                                roleInstances);
        }

        private static XElement Error(string code, string message)
        {
            return new XElement(ns + "Error", new XElement(ns + "Code", code), new XElement(ns + "Message", message));
        }

        #endregion
    }
}
