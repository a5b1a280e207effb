/*
 * Wraps calls to the Windows Azure service management REST interface. Each public method builds a
 * URL from managementUrl, the subscription id and a resource path, then adds the x-ms-version
 * header and a client certificate loaded from a file. It sends a GET, POST or DELETE through
 * HttpWebRequest and folds the outcome into a new DataAccessResult. Write calls count as
 * successful only on 202 Accepted, while read calls parse the XML reply into entity objects by
 * matching lower-cased element names. The only shared state is the two static strings read at
 * class load, so calls do not depend on each other, except that UpdateDeploymentStatus returns a
 * request id that GetOperationStatus can poll.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Entities;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Collections.Specialized;
using System.IO;
using System.Configuration;

namespace DataAccess
{
    /// <summary>
    ///  DataAccess class.
    /// </summary>
    /// 
    public class DataAccess
    {
        //define Windows Azure REST service version
        private static string x_ms_version = "2009-10-01";

        //define the management service address, from the appSettings key ManagementUrl
        private static string managementUrl = ConfigurationManager.AppSettings["ManagementUrl"] ?? "https://management.core.windows.net/";

        #region Upgrade Deployment
        
        /// <summary>
        /// UpgradeDeployment()
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription id</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="DeploymentSlot">Deployment slot</param>
        /// <param name="mode">Upgrade mode</param>
        /// <param name="PkgURL">Package URL</param>
        /// <param name="ConfigFile">.cscfg file path</param>
        /// <param name="Label">Upgrade label</param>
        /// <param name="RoletoUpgrade">Role to upgrade</param>
        /// <returns>Upgrade deployment result</returns>
        public DataAccessResult UpgradeDeployment(string SubscriptionID, string CertificatePath, string ServiceName,
                                                         string DeploymentSlot, string mode, string PkgURL, string ConfigFile,
                                                         string Label, string RoletoUpgrade)
        {
            // Flow: read the .cscfg file as raw bytes, base64 it, build the URL ending in
            // "/?comp=upgrade", fill the XML body, then POST it. For example, subscription "sub",
            // service "svc" and slot "staging" give managementUrl +
            // "sub/services/hostedservices/svc/deploymentslots/staging/?comp=upgrade". This only
            // works when managementUrl ends with '/'. The default does, but a configured
            // ManagementUrl without the slash would run the host into the subscription id.
            DataAccessResult result = new DataAccessResult();
            // Declared outside the try so the finally block can close it. It stays null when
            // GetResponse throws, and the finally block checks for that.
            WebResponse httpresponse = null;
            
            // The file read sits inside the try as well, so a missing or unreadable ConfigFile
            // ends up in result.Error through the general catch instead of propagating to the
            // caller.
            try
            {
                //construct the necessary requirement for invoking the management api call
                
                //1. get the binary value of the configuration file
                
                FileStream fstream = new FileStream(ConfigFile, FileMode.Open, FileAccess.Read);

                // read binary value
                byte[] binfile = new byte[fstream.Length];
                
                // The buffer is sized to the whole file and filled with the raw bytes, so the
                // base64 text carries the file exactly as stored, including any byte-order mark,
                // rather than re-encoded text.
                fstream.Read(binfile,0,Convert.ToInt32(fstream.Length));

                // Closing here releases the file before the network round trip begins.
                fstream.Close();
                
                // convert it to base64
                string ConfigEncode = Convert.ToBase64String(binfile);
                                
                //3. Construct the request url
                string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" + ServiceName + "/deploymentslots/" +
                                DeploymentSlot + "/?comp=upgrade";

                //4. Construct the request body
                string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\r\n" +
                              "<UpgradeDeployment xmlns=\"http://schemas.microsoft.com/windowsazure\">" + "\r\n" +
                              "  <Mode>{0}</Mode>" + "\r\n" +
                              "  <PackageUrl>{1}</PackageUrl>" + "\r\n" +
                              "  <Configuration>{2}</Configuration>" + "\r\n" +
                              "  <Label>{3}</Label>" + "\r\n" +
                              "  <RoleToUpgrade>{4}</RoleToUpgrade>" + "\r\n" +
                              "</UpgradeDeployment>";
                // convert the label to base64, as CreateDeploy does
                Label = Convert.ToBase64String(Encoding.Default.GetBytes(Label));

                // {0} to {4} are filled with mode, package URL, base64 configuration, base64
                // label and role to upgrade, in that order, without XML escaping. A '<' or '&' in
                // mode, PkgURL or RoletoUpgrade therefore yields a malformed body.
                string bodystr = string.Format(body, mode, PkgURL, ConfigEncode, Label, RoletoUpgrade);

                //5. prepare the http headers
                NameValueCollection headers = new NameValueCollection();
                // The same static version string goes on every request this class sends, so
                // changing the field switches the API version for all methods at once.
                headers.Add("x-ms-version", DataAccess.x_ms_version);

                //6. Load the certificate
                X509Certificate cert = X509Certificate.CreateFromCertFile(CertificatePath);

                //7. Invoke the REST call and retrieve the result
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);
                // A POST with a body, so the request stream below must be written before
                // GetResponse is called.
                httprequest.Method = "POST";
                // The certificate loaded from CertificatePath authenticates the caller to the
                // management endpoint. Loading a missing or invalid file throws, and the general
                // catch records it.
                httprequest.ClientCertificates.Add(cert);
                // Marks the body as XML, matching the UpgradeDeployment document built above.
                httprequest.ContentType = "application/xml";

                if (headers != null)
                {
                    // Adds every pair from the collection, here only x-ms-version, to the request
                    // headers.
                    httprequest.Headers.Add(headers);
                }

                // StreamWriter over a raw stream writes UTF-8 without a byte-order mark, which
                // matches the encoding named in the XML prolog. Disposing the writer closes the
                // request stream, and that has to happen before GetResponse.
                using (StreamWriter mstream = new StreamWriter(httprequest.GetRequestStream()))
                {
                    mstream.Write(bodystr);

                    mstream.Close();
                }

                // HttpWebRequest throws WebException for 4xx and 5xx replies, so error statuses
                // reach the catch blocks and never get here.
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    var hresponse = (HttpWebResponse)httpresponse;

                    // Only 202 Accepted counts as success. Any other 2xx status, such as 200,
                    // leaves the flag false with no Error set. A 202 means the request was
                    // accepted, not that the upgrade has finished, and this method does not poll
                    // for completion.
                    result.IsOperationSuccessful = hresponse.StatusCode.Equals(HttpStatusCode.Accepted);
                }

            }
            catch (WebException wex)
            {
                // A WebException also covers connection failures and error statuses. Its Response,
                // if any, is not read here, so only the exception object reaches the caller.
                result.IsOperationSuccessful = false;

                // The WebException catch comes first because C# requires the more specific type
                // before Exception. Both branches record the same two fields.
                result.Error = wex;
            }
            catch (Exception ex)
            {
                result.IsOperationSuccessful = false;

                result.Error = ex;
            }
            finally
            {
                if (httpresponse != null)
                {
                    // Releases the connection on every path that produced a response, whether the
                    // status check ran or a later step threw.
                    httpresponse.Close();
                }

                httpresponse = null;
            }

            // Any exception thrown inside the try comes back as a result object with
            // IsOperationSuccessful false and Error set, never as a thrown exception.
            return result;
        }
        #endregion
        #region Swap
        
        /// <summary>
        /// Swap
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="ProductionName">Windows Azure production Service's name</param>
        /// <param name="SourceDeploymentName">Windows Azure deployment Service's name</param>
        /// <returns></returns>
        public DataAccessResult Swap(string SubscriptionID, string CertificatePath, 
                                           string ServiceName,
                                            string ProductionName, string SourceDeploymentName)

        {
            // Posts a Swap document naming the production and source deployments to the hosted
            // service URL itself, managementUrl + subscription + "/services/hostedservices/" +
            // service, with no deploymentslots segment. The URL and body are built before the try,
            // and string concatenation and string.Format treat null arguments as empty text, so
            // these steps do not throw on null.
            DataAccessResult result = new DataAccessResult();

            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\r\n" +
                          "<Swap xmlns=\"http://schemas.microsoft.com/windowsazure\">" + "\r\n" +
                          "  <Production>{0}</Production>" + "\r\n" +
                          "  <SourceDeployment>{1}</SourceDeployment>" + "\r\n" +
                          "</Swap>";

            string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" +
                           ServiceName;

            // For example, ProductionName "prod1" and SourceDeploymentName "stage1" yield
            // <Production>prod1</Production> and <SourceDeployment>stage1</SourceDeployment>. The
            // values are inserted without XML escaping.
            string bodystr = string.Format(body, ProductionName, SourceDeploymentName);

            // Holds the response body, which is read in full but used only to gate the status
            // check below.
            string returnvalue = string.Empty;

            WebResponse httpresponse = null;

            try
            {
                NameValueCollection header = new NameValueCollection();

                header.Add("x-ms-version", DataAccess.x_ms_version);

                // The constructor loads the certificate from a file path, as CreateFromCertFile does
                // in the other methods. Either way, the certificate is attached for client
                // authentication of the management call.
                X509Certificate2 cert = new X509Certificate2(CertificatePath);
                
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);
                httprequest.Method = "POST";
                httprequest.ClientCertificates.Add(cert);
                httprequest.ContentType = "application/xml";
                // ContentLength must be set before GetRequestStream and has to equal the bytes
                // actually written. It is the UTF-8 byte count, matching the BOM-less UTF-8 writer
                // below, so a name containing "é" adds two bytes, not one.
                httprequest.ContentLength = System.Text.Encoding.UTF8.GetBytes(bodystr).Length;

                if (header != null)
                {
                    httprequest.Headers.Add(header);
                }

                using (StreamWriter mstream = new StreamWriter(httprequest.GetRequestStream()))
                {
                    mstream.Write(bodystr);

                    mstream.Close();
                }

                // Error statuses throw here as WebException, as in UpgradeDeployment.
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    // The second argument turns on byte-order-mark detection, so a reply marked as
                    // UTF-16 or UTF-8 is decoded accordingly. Without a mark, it falls back to
                    // UTF-8.
                    using (StreamReader sr = new StreamReader(httpresponse.GetResponseStream(), true))
                    {
                        returnvalue = sr.ReadToEnd();

                        sr.Close();
                    }

                    // ReadToEnd returns an empty string rather than null for an empty body, so
                    // this branch runs for every response that was read.
                    if (returnvalue != null)
                    {
                        var httpresult = (HttpWebResponse)httpresponse;

                        // As with the other write calls, only 202 Accepted is reported as success.
                        result.IsOperationSuccessful = httpresult.StatusCode.Equals(HttpStatusCode.Accepted);
                    }
                }
            }

            catch (WebException wex)
            {
                // Error is set before the flag here, the reverse of the other methods. The order
                // has no effect because neither assignment can throw.
                result.Error = wex;

                result.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                result.Error = ex;

                result.IsOperationSuccessful = false;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }

                httpresponse = null;
            }

            return result;

        }

        #endregion
        #region ListHostServices

        /// <summary>
        /// GetListHostServices
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <returns></returns>
        public DataAccessResult GetListHostServices(string SubscriptionID, string CertificatePath)
        {
            // Lists the hosted services of a subscription with a bodyless GET and turns each child
            // element of the reply's root into a HostedService holding its service name and URL.
            DataAccessResult result = new DataAccessResult();

            // For example, subscription "sub" gives managementUrl + "sub/services/hostedservices".
            string GetHostedUrl = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices";
            
            string httpresult = string.Empty;

            WebResponse httpresponse = null;

            try
            {
                NameValueCollection header = new NameValueCollection();

                header.Add("x-ms-version", DataAccess.x_ms_version);

                X509Certificate cert = X509Certificate.CreateFromCertFile(CertificatePath);

                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(GetHostedUrl);

                // A GET carries no body, so no content type, length or request stream is set.
                httprequest.Method = "GET";

                httprequest.ClientCertificates.Add(cert);

                if (header != null)
                {
                    httprequest.Headers.Add(header);
                }

                // Non-success statuses throw WebException here and skip the parsing entirely.
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    using (StreamReader mstream = new StreamReader(httpresponse.GetResponseStream(), true))
                    {
                        // Reads the whole reply into memory before parsing.
                        httpresult = mstream.ReadToEnd();

                        mstream.Close();
                    }
            
                    if (httpresult != null)
                    {
                        var hostservicelist = new List<HostedService>();

                        //Convert xml to collection of HostedService
                        var root = XElement.Parse(httpresult);

                        // Only the root's direct children are taken, and each one becomes a
                        // HostedService whatever its element name.
                        IEnumerable<XElement> hostedservices = root.Elements();

                        foreach (var temp in hostedservices)
                        {
                            var hostedservice = new HostedService();
                            //Deal with each hostedservice node
                            foreach (var child in temp.Elements())
                            {
                                // LocalName drops the XML namespace, and Trim plus ToLower make
                                // the match case-insensitive, so "ServiceName" in any namespace
                                // becomes "servicename".
                                var xmlfieldname = child.Name.LocalName.Trim().ToLower();

                                // Value joins the text of the element and all its descendants. For
                                // these leaf elements that is just their content.
                                var xmlfieldvalue = child.Value;

                                //make hostedservice data model
                                switch (xmlfieldname)
                                {
                                    case "servicename":

                                        // If a service element repeats this child, the last
                                        // occurrence wins.
                                        hostedservice.ServiceName = xmlfieldvalue;
                                        break;

                                    case "url":

                                        hostedservice.Url = xmlfieldvalue;
                                        break;
                                    // Any other child element is ignored, so a service without a
                                    // ServiceName element keeps the property's default value.
                                    default:
                                        break;
                                }
                            }

                            // Each service is added even if none of its fields matched.
                            hostservicelist.Add(hostedservice);
                        }

                        // Success is set only after the whole reply has been parsed, so a root
                        // with no children gives an empty list and a true flag.
                        result.IsOperationSuccessful = true;

                        result.HostServiceList = hostservicelist;
                    }
                }
            }
            catch (WebException wex)
            {
                result.Error = wex;

                // On failure the list is set to null, so callers see no list at all rather than an
                // empty one.
                result.HostServiceList = null;

                result.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                result.Error = ex;

                result.HostServiceList = null;

                result.IsOperationSuccessful = false;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }
                httpresponse = null;
            }

            return result;
        }

        #endregion
        #region GetHostServiceProperty

        /// <summary>
        /// GetHostServiceProperty
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="EmbedDetail">Embed detail</param>
        /// <returns></returns>
        public DataAccessResult GetHostServiceProperty(string SubscriptionID, string CertificatePath, string ServiceName,
                                                                                                                            bool EmbedDetail)
        {
            // Fetches one hosted service and builds a HostedServiceProperty from it. Top-level
            // fields come directly from root children, the HostedServiceProperties element fills
            // location, affinity group, label and description, and a Deployments element, when
            // present, becomes a list of DeploymentProperty, each with its own RoleInstance list.
            DataAccessResult result = new DataAccessResult();

            string geturl = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/"
                            + ServiceName;

            // With detail requested, the URL gains the query, for example managementUrl +
            // "sub/services/hostedservices/svc?embed-detail=true". Without it, the query is
            // omitted, and the deployments case below runs only if the reply contains a
            // Deployments element anyway.
            if (EmbedDetail)
            {
                geturl += "?embed-detail=true";
            }

            var returnvalue = string.Empty;

            WebResponse httpresponse = null;
          
            try
            {
                //initiate the necessary parameters
                // prepare the http request header
                var headers = new NameValueCollection();
                headers.Add("x-ms-version", DataAccess.x_ms_version);

                // prepare the certificate object
                var cert = X509Certificate.CreateFromCertFile(CertificatePath);

                //invoke http get method
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(geturl);

                httprequest.Method = "GET";

                httprequest.ClientCertificates.Add(cert);
                //add the request header
                if (headers != null)
                {
                    httprequest.Headers.Add(headers);
                }

                //Send the request and  get the response
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    using (var mstream = new StreamReader(httpresponse.GetResponseStream(),
                                                                 true))
                    {
                        returnvalue = mstream.ReadToEnd();

                        mstream.Close();
                    }

                    //Convert the response to the meaningful data
                    if (returnvalue != null)
                    {
                        var hostedserviceproperty = new HostedServiceProperty();

                        // As in GetListHostServices, an empty or malformed body throws
                        // XmlException, and the general catch turns that into a failed result.
                        var root = XElement.Parse(returnvalue);

                        // Walks the root's direct children. Nested groups are handled by the inner
                        // loops in the cases below.
                        IEnumerable<XElement> hostedservicepropertynodes = root.Elements();

                        foreach (var temp in hostedservicepropertynodes)
                        {
                            // Element names are matched case-insensitively and without namespace,
                            // as in GetListHostServices.
                            var xmlfieldname = temp.Name.LocalName.Trim().ToLower();

                            var xmlfieldvalue = temp.Value;

                            // convert the xml node to meaningful value
                            switch (xmlfieldname)
                            {

                                case "servicename":

                                    hostedserviceproperty.ServiceName = xmlfieldvalue;

                                    break;

                                case "url":

                                    hostedserviceproperty.Url = xmlfieldvalue;

                                    break;

                                case "hostedserviceproperties":

                                    // The nested properties group is read one level deep.
                                    // Unrecognised children fall out of the switch, which has no
                                    // default, and are ignored.
                                    foreach (var child in temp.Elements())
                                    {
                                        var childfieldname = child.Name.LocalName.Trim().ToLower();

                                        var childfieldvalue = child.Value;

                                        switch (childfieldname)
                                        {

                                            case "location":

                                                hostedserviceproperty.Location = childfieldvalue;

                                                break;

                                            case "affinitygroup":

                                                hostedserviceproperty.AffinityGroup = childfieldvalue;

                                                break;

                                            case "label":
                                                //Convert base64 to String
                                                byte[] b = System.Convert.FromBase64String(childfieldvalue);

                                                // ASCII decoding turns bytes above 127 into '?'. For
                                                // example, "YWJj" decodes to bytes 61 62 63, which
                                                // gives "abc", but a label stored with non-ASCII
                                                // characters does not come back intact.
                                                hostedserviceproperty.Label = System.Text.Encoding.ASCII.GetString(b);

                                                break;

                                            case "description":

                                                hostedserviceproperty.Description = childfieldvalue;

                                                break;

                                        }

                                    }

                                    break;

                                case "deployments":

                                    // A fresh list is built for each Deployments element. If the
                                    // element appears twice, the second list replaces the first.
                                    var deploymentpropertylist = new List<DeploymentProperty>();

                                    // Each child of Deployments is treated as one deployment,
                                    // whatever its name.
                                    foreach (var _temp in temp.Elements())
                                    {
                                        var deploymentproperty = new DeploymentProperty();

                                        //Deal with each deployment node
                                        foreach (var child in _temp.Elements())
                                        {
                                            var xmlfield = child.Name.LocalName.Trim().ToLower();

                                            var xmlvalue = child.Value;

                                            // make domain model
                                            switch (xmlfield)
                                            {

                                                case "name":

                                                    deploymentproperty.Name = xmlvalue;

                                                    break;

                                                case "deploymentslot":

                                                    deploymentproperty.DeploymentSlot = xmlvalue;

                                                    break;

                                                case "privateid":

                                                    deploymentproperty.PrivateID = xmlvalue;

                                                    break;

                                                case "label":

                                                    // Same base64 label handling as the service label,
                                                    // with the same ASCII limits and the same
                                                    // FormatException behaviour.
                                                    byte[] b = System.Convert.FromBase64String(xmlvalue);

                                                    deploymentproperty.Label = System.Text.Encoding.ASCII.GetString(b);

                                                    break;

                                                case "status":

                                                    deploymentproperty.Status = xmlvalue;

                                                    break;

                                                case "configuration":

                                                    deploymentproperty.Configuration = xmlvalue;

                                                    break;
                                                case "url":

                                                    deploymentproperty.Url = xmlvalue;

                                                    break;

                                                case "roleinstancelist":

                                                    // Each child of RoleInstanceList becomes one
                                                    // RoleInstance, built from its rolename,
                                                    // instancename and instancestatus children.
                                                    var roleinstancelist = new List<RoleInstance>();

                                                    foreach (var instances in child.Elements())
                                                    {
                                                        var roleinstance = new RoleInstance();

                                                        foreach (var v in instances.Elements())
                                                        {
                                                            var field = v.Name.LocalName.Trim().ToLower();

                                                            var value = v.Value;

                                                            switch (field)
                                                            {

                                                                case "rolename":

                                                                    roleinstance.RoleName = value;

                                                                    break;

                                                                case "instancename":

                                                                    roleinstance.InstanceName = value;

                                                                    break;

                                                                case "instancestatus":

                                                                    // The reply's instance status text is stored in the
                                                                    // InstanceState property.
                                                                    roleinstance.InstanceState = value;

                                                                    break;



                                                                // Any other instance field is ignored.
                                                                default:

                                                                    break;
                                                            }



                                                        }

                                                        // Every instance element is added, even one with
                                                        // none of the three fields.
                                                        roleinstancelist.Add(roleinstance);
                                                    }

                                                    // A second RoleInstanceList element in the same
                                                    // deployment replaces the first list instead of
                                                    // extending it.
                                                    deploymentproperty.RoleInstanceList = roleinstancelist;

                                                    break;
                                            }
                                        }

                                        deploymentpropertylist.Add(deploymentproperty);

                                    }

                                    // Assigned once the whole Deployments element has been walked,
                                    // so the list is complete when set.
                                    hostedserviceproperty.DeploymentPropertyList = deploymentpropertylist;

                                    break;

                                default:

                                    break;



                            }

                        }

                        // If no ServiceName element was seen, the name is taken from the text
                        // after the last '/' in Url. For example,
                        // ".../services/hostedservices/svc" gives "svc". A Url with no '/' gives
                        // LastIndexOf -1, so Substring(0) returns the whole Url. A null Url throws
                        // NullReferenceException, which the general catch turns into a failed
                        // result.
                        if (string.IsNullOrEmpty(hostedserviceproperty.ServiceName))
                        {
                            hostedserviceproperty.ServiceName =
                                hostedserviceproperty.Url.Substring(hostedserviceproperty.Url.LastIndexOf('/') + 1);
                        }

                        // Reached only after parsing and the name fallback complete without
                        // throwing.
                        result.IsOperationSuccessful = true;

                        result.ServiceProperty = hostedserviceproperty;
                    }
                }
               
            }
            catch (WebException wex)
            {

                result.IsOperationSuccessful = false;

                result.Error = wex;

                // On failure ServiceProperty is set to null, so no partly built object reaches the
                // caller.
                result.ServiceProperty = null;
            }
            catch (Exception ex)
            {
                result.IsOperationSuccessful = false;

                result.Error = ex;

                result.ServiceProperty = null;
            }
            finally
            {
                //释放http response对象资源
 
                if (httpresponse != null)
                {
                    // Closes the response on all paths, as in the other methods.
                    httpresponse.Close();
                }

                httpresponse = null;

            }


            return result;

        }

        #endregion
        #region GetDeploymentProperty

        /// <summary>
        /// GetDeploymentProperty
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="DeploymentSlot">Deployment slot</param>
        /// <returns></returns>
        public DataAccessResult GetDeploymentProperty(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot)
        {
            // Fetches the deployment in one slot with a bodyless GET to managementUrl +
            // subscription + "/services/hostedservices/" + service + "/deploymentslots/" + slot,
            // and maps it into a DeploymentProperty that includes upgrade status and role
            // instances.
            DataAccessResult result = new DataAccessResult();

            string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" +
                            ServiceName + "/deploymentslots/" + DeploymentSlot;

            string httpresult = string.Empty;

            WebResponse httpresponse = null;

            try
            {
                NameValueCollection headers = new NameValueCollection();
                headers.Add("x-ms-version", DataAccess.x_ms_version);

                // prepare the certificate object
                var cert = X509Certificate.CreateFromCertFile(CertificatePath);

                //invoke http get method
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);

                httprequest.Method = "GET";

                httprequest.ClientCertificates.Add(cert);
                //add the request header
                if (headers != null)
                {
                    httprequest.Headers.Add(headers);
                }

                //Send the request and  get the response
                httpresponse = httprequest.GetResponse();

                // Error statuses throw before this point, so a missing deployment surfaces as a
                // WebException in Error.
                if (httpresponse != null)
                {
                    using (StreamReader mstream = new StreamReader(httpresponse.GetResponseStream(), true))
                    {
                        httpresult = mstream.ReadToEnd();

                        mstream.Close();
                    }
            
                    if (httpresult != null)
                    {
                        var deploymentproperty = new DeploymentProperty();

                        //Convert xml to DeploymentProperty
                        var root = XElement.Parse(httpresult);

                        // Here the root's children are the deployment's own fields.
                        // GetHostServiceProperty finds the same fields one level deeper, under
                        // Deployments.
                        IEnumerable<XElement> deployment = root.Elements();

                        foreach (var child in deployment)
                        {
                            // Names are matched lower-cased and without namespace, as elsewhere in
                            // the class.
                            var xmlfieldname = child.Name.LocalName.Trim().ToLower();

                            var xmlfieldvalue = child.Value;

                            //make deploymentproperty data model
                            switch (xmlfieldname)
                            {
                                case "name":

                                    deploymentproperty.Name = xmlfieldvalue;

                                    break;

                                case "privateid":

                                    deploymentproperty.PrivateID = xmlfieldvalue;

                                    break;
                                case "label":

                                    // Base64 label. Invalid data throws FormatException and fails
                                    // the whole call.
                                    byte[] b = System.Convert.FromBase64String(xmlfieldvalue);

                                    // Decoded as ASCII, so bytes above 127 become '?'.
                                    deploymentproperty.Label = System.Text.Encoding.ASCII.GetString(b);

                                    break;
                                case "status":

                                    deploymentproperty.Status = xmlfieldvalue;

                                    break;

                                case "configuration":

                                    deploymentproperty.Configuration = xmlfieldvalue;

                                    break;

                                case "deploymentslot":

                                    deploymentproperty.DeploymentSlot = xmlfieldvalue;

                                    break;

                                case "url":

                                    deploymentproperty.Url = xmlfieldvalue;

                                    break;

                                case "upgradestatus":

                                    // The upgrade-status group is flattened into three properties
                                    // on DeploymentProperty. If the element is absent, those
                                    // properties keep their defaults.
                                    foreach (var node in child.Elements())
                                    {
                                        var nodename = node.Name.LocalName.Trim().ToLower();

                                        var nodevalue = node.Value;

                                        switch (nodename)
                                        {
                                            case "upgradetype":

                                                deploymentproperty.UpgradeType = nodevalue;

                                                break;

                                            case "currentupgradedomain":

                                                // Stored as the raw text, not converted to a number.
                                                deploymentproperty.CurrentUpgradeDomain = nodevalue;
                                                break;

                                            case "currentupgradedomainstate":

                                                deploymentproperty.CurrentUpgradeDomainState = nodevalue;
                                                break;

                                            default:
                                                break;
                                        }
                                    }

                                    break;

                                case "roleinstancelist":

                                    // Built the same way as in GetHostServiceProperty: one
                                    // RoleInstance per child element, with unknown fields skipped.
                                    var roleinstancelist = new List<RoleInstance>();

                                    foreach (var instance in child.Elements())
                                    {
                                        var roleinstance = new RoleInstance();

                                        foreach (var v in instance.Elements())
                                        {
                                            var field = v.Name.LocalName.Trim().ToLower();

                                            var value = v.Value;

                                            switch (field)
                                            {

                                                case "rolename":

                                                    roleinstance.RoleName = value;

                                                    break;

                                                case "instancename":

                                                    roleinstance.InstanceName = value;

                                                    break;

                                                case "instancestatus":

                                                    roleinstance.InstanceState = value;

                                                    break;

                                                default:

                                                    break;
                                            }



                                        }

                                        roleinstancelist.Add(roleinstance);
                                    }

                                    // A repeated RoleInstanceList element replaces the list built
                                    // from an earlier one.
                                    deploymentproperty.RoleInstanceList = roleinstancelist;

                                    break;

                            }
                        }

                    // Reached only after every field has been parsed without an exception.
                    result.IsOperationSuccessful = true;

                    result.DeploymentProperty = deploymentproperty;

                    }
                }
            }
            catch (WebException wex)
            {
                result.IsOperationSuccessful = false;

                // On failure DeploymentProperty is set to null, so callers see no object rather
                // than a partly filled one.
                result.DeploymentProperty = null;

                result.Error = wex;
            }
            catch (Exception ex)
            {
                result.IsOperationSuccessful = false;

                result.DeploymentProperty = null;

                result.Error = ex;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }

                httpresponse = null;

            }

            return result;

        }

        #endregion
        #region CreateDeploy

        /// <summary>
        /// CreateDeploy
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="DeploymentSlot">Deployment slot</param>
        /// <param name="DeployName">Deploy name</param>
        /// <param name="PkgUrl">Package URL</param>
        /// <param name="ConfigFile">.cscfg file path</param>
        /// <param name="Label">Deploy label</param>
        /// <returns></returns>
        public DataAccessResult CreateDeploy(string SubscriptionID, string CertificatePath, string ServiceName,
                                                  string DeploymentSlot, string DeployName, string PkgUrl, string ConfigFile, string Label)
        {
            // Creates a deployment by POSTing a CreateDeployment document to the slot URL, with no
            // comp query. The .cscfg file is read as raw bytes and base64-encoded, and the label
            // is base64-encoded too. As with the other write calls, success means 202 Accepted.
            DataAccessResult result = new DataAccessResult();

            string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" +
                            ServiceName + "/deploymentslots/" + DeploymentSlot;

            // The placeholders run name, package URL, label, configuration. This order differs
            // from UpgradeDeployment's template, so the string.Format arguments below must follow
            // this order.
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\r\n" +
              "<CreateDeployment xmlns=\"http://schemas.microsoft.com/windowsazure\">" + "\r\n" +
              "  <Name>{0}</Name>" + "\r\n" +
              "  <PackageUrl>{1}</PackageUrl>" + "\r\n" +
              "  <Label>{2}</Label>" + "\r\n" +
              "  <Configuration>{3}</Configuration>" + "\r\n" +
              "</CreateDeployment>" + "\r\n";

            WebResponse httpresponse = null;

            try
            {
                // read the configuration file and convert it to base64
                FileStream fstream = new FileStream(ConfigFile, FileMode.Open, FileAccess.Read);

                byte[] binfile = new byte[fstream.Length];

                // Fills the buffer with the file's raw bytes, as UpgradeDeployment does, so the
                // service receives the file exactly as stored.
                fstream.Read(binfile, 0, Convert.ToInt32(fstream.Length));

                fstream.Close();

                string ConfigEncode = Convert.ToBase64String(binfile);

                // convert the label to base64
                byte[] labelbyte = Encoding.Default.GetBytes(Label);

                // Encoding.Default uses the system's ANSI code page. For the label "abc" the bytes
                // are 61 62 63, so the element carries "YWJj". The read methods decode labels as
                // ASCII, so only ASCII labels read back unchanged.
                Label = Convert.ToBase64String(labelbyte);

                // Arguments fill {0} to {3} in template order. The values are not XML-escaped.
                var bodystr = string.Format(body, DeployName, PkgUrl, Label, ConfigEncode);

                NameValueCollection headers = new NameValueCollection();

                headers.Add("x-ms-version", DataAccess.x_ms_version);

                X509Certificate cert = X509Certificate.CreateFromCertFile(CertificatePath);

                // HttpWebRequest works out the body length on its own here, because ContentLength
                // is not set before the stream is written.
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);

                httprequest.Method = "POST";

                httprequest.ClientCertificates.Add(cert);

                httprequest.ContentType = "application/xml";

                if (headers != null)
                {
                    httprequest.Headers.Add(headers);
                }

                using (StreamWriter mstream = new StreamWriter(httprequest.GetRequestStream()))
                {
                    mstream.Write(bodystr);

                    mstream.Close();
                }

                // A 4xx or 5xx reply, such as a slot that already holds a deployment, throws
                // WebException here.
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    var httpresult = (HttpWebResponse)httpresponse;

                    // Only 202 Accepted counts as success.
                    result.IsOperationSuccessful = httpresult.StatusCode.Equals(HttpStatusCode.Accepted);
                }


            }
            catch (WebException wex)
            {
                result.IsOperationSuccessful = false;

                result.Error = wex;
            }

            catch (IOException ioex)
            {
                result.IsOperationSuccessful = false;

                result.Error = ioex;
            }

            catch (Exception ex)
            {
                result.IsOperationSuccessful = false;

                result.Error = ex;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }

                httpresponse = null;
            }
            
            return result;

        }

        #endregion

        
        #region DeleteDeployment
        
        /// <summary>
        /// DeleteDeployment()
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="DeploymentSlot">Deployment slot</param>
        /// <returns>Delete result</returns>
        public DataAccessResult DeleteDeployment(string SubscriptionID, string CertificatePath, string ServiceName, string DeploymentSlot)
        {
            // Removes the deployment in a slot with a bodyless DELETE to the slot URL. It reads
            // and discards any response body, then reports success only on 202 Accepted.
            var result = new DataAccessResult();

            // construct the rest api call variables
            
            // 1. construct http resquest url
            string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" + ServiceName
                         + "/deploymentslots/" + DeploymentSlot;

            // 2. prepare the http response string
            var httpresult = string.Empty;

            // 3. prepare the http response object
            WebResponse httpresponse = null;

            try
            {
                // 1. initiate the necessary variables

                // 1.1 Prepare the necessary http header.
                NameValueCollection headers = new NameValueCollection();
                headers.Add("x-ms-version", DataAccess.x_ms_version);

                // 1.2 Prepare the certificate object
                X509Certificate cert = X509Certificate.CreateFromCertFile(CertificatePath);

                // 1.3 Invoke HTTP DELETE method
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);
                // DELETE sends no body, so no content type, length or request stream is needed.
                httprequest.Method = "DELETE";
                httprequest.ClientCertificates.Add(cert);
                //add the request header
                if (headers != null)
                {
                    httprequest.Headers.Add(headers);
                }

                // 1.4 Send the request to Windows Azure REST Service AND return the response
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    // 1.5 Invoke httpresponse.GetResponseStream to get the http response stream
                    using (StreamReader mstream = new StreamReader(httpresponse.GetResponseStream(), true))
                    {
                        // The body is read only so that the response is consumed before the status
                        // check.
                        httpresult = mstream.ReadToEnd();

                        mstream.Close();
                    }

                    // 1.6 Convert the response to meaningful data
                    if (httpresult != null)
                    {
                        var hresponse = (HttpWebResponse)httpresponse;

                        // Any status other than 202 that does not throw leaves the flag false with
                        // no Error.
                        result.IsOperationSuccessful = hresponse.StatusCode.Equals(HttpStatusCode.Accepted);
                    }
                }

                }
            catch (WebException wex)
            {
                result.Error = wex;

                result.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                result.Error = ex;

                result.IsOperationSuccessful = false;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }

                httpresponse = null;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// getXmlValue()
        /// </summary>
        /// <param name="xdoc">xml dom to get</param>
        /// <param name="tagName">tag name</param>
        /// <returns>node value</returns>
        private string getXmlValue(XmlDocument xdoc, string tagName)
        {
            /**Get the node by tag name and return it's value*/
            XmlNodeList xmlNodes = xdoc.GetElementsByTagName(tagName);

            // Returns the text of the first element with that tag name anywhere in the document.
            // When no element matches, the list indexer yields null and reading InnerText throws
            // NullReferenceException. Nothing is caught here, so the exception reaches the caller.
            return xmlNodes[0].InnerText;
        }

        #region ChangeConfigFile
        
        /// <summary>
        /// ChangeConfigFile
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subcription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="DeploymentSlot">Deployment slot</param>
        /// <param name="ConfigFile">Text of the target .cscfg file</param>
        /// <returns></returns>
                public DataAccessResult ChangeConfigFile(string SubscriptionID, string CertificatePath, string ServiceName,
                                    string DeploymentSlot, string ConfigFile)
                {
                    // Posts a ChangeConfiguration document to the slot URL with "/?comp=config".
                    // Unlike UpgradeDeployment and CreateDeploy, ConfigFile here holds the
                    // configuration text itself, not a file path. The encoding steps run before
                    // the try, so a null ConfigFile makes GetBytes throw ArgumentNullException to
                    // the caller instead of being stored in result.Error.
                    DataAccessResult result = new DataAccessResult();

                    string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\r\n" +
                                    "<ChangeConfiguration xmlns=\"http://schemas.microsoft.com/windowsazure\">" + "\r\n" +
                                    "  <Configuration>{0}</Configuration>" + "\r\n" +
                                    "</ChangeConfiguration>";


                    //construct the url
                    string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" +
                                    ServiceName + "/deploymentslots/" + DeploymentSlot + "/?comp=config";

                    //encode .cscfg file
                    byte[] encodeddatabyte = Encoding.UTF8.GetBytes(ConfigFile);

                    // The text is UTF-8 encoded and then base64-encoded. For example, "ab" becomes
                    // bytes 61 62 and then "YWI=". Text passed in this way never carries a
                    // byte-order mark, unlike a file read as raw bytes.
                    string encodeddata = Convert.ToBase64String(encodeddatabyte);

                    // Base64 output contains only letters, digits, '+', '/' and '=', so it is safe
                    // inside the XML element without escaping.
                    string bodystr = string.Format(body, encodeddata);

                    WebResponse httpresponse = null;

                    try
                    {
                        NameValueCollection headers = new NameValueCollection();

                        headers.Add("x-ms-version", DataAccess.x_ms_version);

                        // Loaded with the X509Certificate2 constructor, as in Swap, and attached
                        // the same way as in the other methods.
                        X509Certificate2 cert = new X509Certificate2(CertificatePath);

                        HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);

                        httprequest.Method = "POST";

                        httprequest.ClientCertificates.Add(cert);

                        httprequest.ContentType = "application/xml";

                        // The UTF-8 byte count of the filled body, set before GetRequestStream so
                        // that it matches what the BOM-less writer sends.
                        httprequest.ContentLength = System.Text.Encoding.UTF8.GetBytes(bodystr).Length;

                        if (headers != null)
                        {
                            httprequest.Headers.Add(headers);
                        }

                        using (StreamWriter mstream = new StreamWriter(httprequest.GetRequestStream()))
                        {
                            mstream.Write(bodystr);

                            mstream.Close();
                        }

                        // An invalid configuration rejected by the service comes back as a 4xx
                        // WebException here.
                        httpresponse = httprequest.GetResponse();

                        if (httpresponse != null)
                        {
                            var httpresult = (HttpWebResponse)httpresponse;

                            // Only 202 Accepted counts as success.
                            result.IsOperationSuccessful = httpresult.StatusCode.Equals(HttpStatusCode.Accepted);
                        }

                    }

                    catch (WebException wex)
                    {
                        result.IsOperationSuccessful = false;

                        result.Error = wex;
                    }
                    catch (Exception ex)
                    {
                        result.IsOperationSuccessful = false;

                        result.Error = ex;
                    }
                    finally
                    {
                        if (httpresponse != null)
                        {
                            httpresponse.Close();
                        }

                        httpresponse = null;
                    }


                    return result;
                }
	#endregion

        #region GetOperationStatus
        
        /// <summary>
        /// GetOperationStatus
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Windows Azure certificate path</param>
        /// <param name="RequestID">Request ID returned by other REST call</param>
        /// <returns></returns>
        public DataAccessResult GetOperationStatus(string SubscriptionID, string CertificatePath, string RequestID)
        {
            // Polls the state of an earlier request by GETting managementUrl + subscription +
            // "/operations/" + RequestID. For example, id "abc123" gives
            // ".../sub/operations/abc123". The reply's id, status, HTTP status code and any error
            // code and message are copied into an OperationStatus.
            DataAccessResult result = new DataAccessResult();

            var Url = DataAccess.managementUrl + SubscriptionID + "/operations/" + RequestID;


            var httpresult = string.Empty;

            WebResponse httpresponse = null;

            try
            {
                NameValueCollection headers = new NameValueCollection();
                // Sent with the same version header as every other call in the class.
                headers.Add("x-ms-version", DataAccess.x_ms_version);

                X509Certificate cert = X509Certificate.CreateFromCertFile(CertificatePath);

                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(Url);

                httprequest.Method = "GET";

                httprequest.ClientCertificates.Add(cert);

                if (headers != null)
                {
                    httprequest.Headers.Add(headers);
                }

                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    using (StreamReader mstream = new StreamReader(httpresponse.GetResponseStream(), true))
                    {
                        httpresult = mstream.ReadToEnd();

                        mstream.Close();
                    }

                    if (httpresult != null)
                    {
                        //Convert xml to OperationStatus
                        var root = XElement.Parse(httpresult);

                        var operationstatus = new OperationStatus();

                        // Walks the root's direct children. The Error group is opened by its own
                        // inner loop.
                        IEnumerable<XElement> operationnodes = root.Elements();

                        //Deal with each operation node
                        foreach (var child in operationnodes)
                        {
                            var xmlfieldname = child.Name.LocalName.Trim().ToLower();

                            var xmlfieldvalue = child.Value;

                            //make operationstatus data model
                            switch (xmlfieldname)
                            {

                                case "id":

                                    operationstatus.ID = xmlfieldvalue;

                                    break;

                                case "status":

                                    operationstatus.Status = xmlfieldvalue;

                                    break;

                                case "httpstatuscode":

                                    // The code is kept as text from the reply, not parsed into a
                                    // number or an HttpStatusCode.
                                    operationstatus.HTTPCode = xmlfieldvalue;

                                    break;

                                case "error":

                                    // Only the code and message children of the error group are
                                    // read. Other children fall to the default case.
                                    foreach (var tem in child.Elements())
                                    {
                                        var nodename = tem.Name.LocalName.Trim().ToLower();

                                        var nodevalue = tem.Value;

                                        switch (nodename)
                                        {

                                            case "code":

                                                operationstatus.Code = nodevalue;

                                                break;

                                            case "message":

                                                operationstatus.Message = nodevalue;

                                                break;

                                            default:

                                                break;
                                        }
                                    }

                                    break;

                                default:

                                    break;
                            }
                        }

                        // True means the status query itself worked, not that the tracked
                        // operation succeeded. Callers must check operationstatus.Status, and Code
                        // and Message when they are present.
                        result.IsOperationSuccessful = true;

                        // Assigned only after every node has been processed, so a parse failure
                        // never exposes a partly built status.
                        result.OperationStatus = operationstatus;

                    }
                }
            }
            catch (WebException wex)
            {
                result.Error = wex;

                result.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                result.Error = ex;

                result.IsOperationSuccessful = false;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }

                httpresponse = null;
            }

            return result;
        }


        #endregion

        #region UpdateDeploymentStatus

        /// <summary>
        /// UpdateDeploymentStatus
        /// </summary>
        /// <param name="SubscriptionID">Windows Azure subscription ID</param>
        /// <param name="CertificatePath">Certificate file path</param>
        /// <param name="ServiceName">Windows Azure service name</param>
        /// <param name="DeploymentSlot">Deployment slot</param>
        /// <param name="Status">Target deployment status</param>
        /// <returns></returns>
        public DataAccessResult UpdateDeploymentStatus(string SubscriptionID, string CertificatePath, string ServiceName,
                                                        string DeploymentSlot, string Status)
        {
            // Posts a new status for the deployment in a slot to the slot URL with
            // "/?comp=status". It reports success on 202 Accepted and also returns the service's
            // request id, so the caller can follow the change with GetOperationStatus.
            DataAccessResult result = new DataAccessResult();

            string url = DataAccess.managementUrl + SubscriptionID + "/services/hostedservices/" +
                            ServiceName + "/deploymentslots/" + DeploymentSlot + "/?comp=status";

            // Status is joined into the body by concatenation, not string.Format, and is not
            // XML-escaped. The body is complete before the try, so it needs no later filling.
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "\r\n" +
                          "<UpdateDeploymentStatus xmlns=\"http://schemas.microsoft.com/windowsazure\">" + "\r\n" +
                          "  <Status>" + Status + "</Status>" + "</UpdateDeploymentStatus>";


            WebResponse httpresponse = null;

            try
            {
                NameValueCollection headers = new NameValueCollection();

                headers.Add("x-ms-version", DataAccess.x_ms_version);

                X509Certificate cert = X509Certificate.CreateFromCertFile(CertificatePath);

                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(url);

                httprequest.Method = "POST";

                httprequest.ClientCertificates.Add(cert);

                // This is the only call in the class that declares atom+xml instead of
                // application/xml.
                httprequest.ContentType = "application/atom+xml";

                // The UTF-8 byte count of the body, set before the stream is opened so that it
                // matches the BOM-less writer's output.
                httprequest.ContentLength = System.Text.Encoding.UTF8.GetBytes(body).Length;

                if (headers != null)
                {
                    httprequest.Headers.Add(headers);
                }

                using (StreamWriter mstream = new StreamWriter(httprequest.GetRequestStream()))
                {
                    mstream.Write(body);

                    mstream.Close();
                }

                // Error statuses throw WebException here, so RequestID is captured only for
                // replies that did not throw.
                httpresponse = httprequest.GetResponse();

                if (httpresponse != null)
                {
                    var httpresult = (HttpWebResponse)httpresponse;

                    // Only 202 Accepted counts as success. The request id below is captured even
                    // when the status is something else.
                    result.IsOperationSuccessful = httpresult.StatusCode.Equals(HttpStatusCode.Accepted);

                    // Among the methods here, only this one copies x-ms-request-id into the
                    // result. Passing that value as RequestID to GetOperationStatus tracks the
                    // status change until it finishes. If the header is missing, RequestID keeps
                    // its default.
                    if (httpresponse.Headers["x-ms-request-id"] != null)
                    {
                        result.RequestID = httpresponse.Headers["x-ms-request-id"];
                    }


                }

            }
            catch (WebException wex)
            {
                result.Error = wex;

                result.IsOperationSuccessful = false;
            }
            catch (Exception ex)
            {
                result.Error = ex;

                result.IsOperationSuccessful = false;
            }
            finally
            {
                if (httpresponse != null)
                {
                    httpresponse.Close();
                }

                httpresponse = null;
            }

            // As elsewhere, failures inside the try come back as a result with Error set instead
            // of a thrown exception.
            return result;

        }

        #endregion
    }
}
