/*
 * Runs ServiceController against the in-memory management server over HTTP and checks what comes
 * back through its completion events. The server's state is shared by every test of the class, and
 * their order is not fixed. Tests that expect an empty slot therefore share the service empty and
 * never create in it. Expected values follow the server's rules: instances are named after their
 * role with _IN_ and an index up to the configuration's count, new deployments are Suspended, and
 * refusals surface as a WebException whose response carries the server's status code. A typical
 * test creates a deployment, runs one operation, then reads the slot back with GetDeployment.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Entities;
using ManagementService;
using ServiceController;
using Xunit;

namespace WpfApplication2.Tests
{
    /// <summary>
    /// Starts the management service stand-in once, on the address that App.config gives as
    /// ManagementUrl, with the hosted services of services.xml.
    /// </summary>
    public class ManagementServiceFixture
    {
        /// <summary>
        /// xUnit builds this once for the test class, and the listener keeps serving on its
        /// background thread. ManagementUrl must end in a slash, both for HttpListener and because
        /// the server appends the subscription id to it to build service URLs.
        /// </summary>
        public ManagementServiceFixture()
        {
            new ManagementServer(ConfigurationManager.AppSettings["ManagementUrl"], ServiceControllerTests.SubscriptionID,
                                 Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.xml")).Start();
        }
    }

    /// <summary>
    /// Each test drives ServiceController as the windows do: call the Async method with a
    /// UserState, wait for the completion event and read its ServiceControllerEventArgs. Each
    /// test that changes deployments has a hosted service of its own.
    /// </summary>
    public class ServiceControllerTests : IClassFixture<ManagementServiceFixture>
    {
        public const string SubscriptionID = "test-subscription";
        static readonly string CertificatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "management.cer");
        /// <summary>
        /// The tests rely on this file holding one role, WebRole, with count="2". That gives the
        /// two instances WebRole_IN_0 and WebRole_IN_1, and the edits below rewrite that count.
        /// </summary>
        static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceConfiguration.cscfg");
        const string PackageUrl = "http://packages.example/app.cspkg";

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test starts with a controller
        /// that has no handlers.
        /// </summary>
        ServiceController.ServiceController controller = new ServiceController.ServiceController();

        #region helpers

        /// <summary>
        /// Subscribes before calling, so a completion raised quickly is not missed, then blocks for
        /// up to 30 seconds until count events have arrived. The lock guards the list in case two
        /// completions run on different threads.
        /// </summary>
        static List<ServiceControllerEventArgs> WaitAll(int count, Action<ServiceControllerEventHandler> subscribe, Action call)
        {
            List<ServiceControllerEventArgs> results = new List<ServiceControllerEventArgs>();
            ManualResetEvent done = new ManualResetEvent(false);
            subscribe(delegate(object sender, ServiceControllerEventArgs e)
            {
                lock (results)
                {
                    results.Add(e);
                    // Handlers are never unsubscribed, so a later call of the same kind in the
                    // same test also lands here and pushes the list past count; this check then
                    // stays false.
                    if (results.Count == count)
                    {
                        done.Set();
                    }
                }
            });
            call();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)), "the completion event was not raised");
            return results;
        }

        static ServiceControllerEventArgs Wait(Action<ServiceControllerEventHandler> subscribe, Action call)
        {
            return WaitAll(1, subscribe, call)[0];
        }

        /// <summary>
        /// The label sent is DeployName plus " label" and the user state is "create"; the tests
        /// below check both.
        /// </summary>
        ServiceControllerEventArgs Create(string ServiceName, string DeploymentSlot, string DeployName, string ConfigFile)
        {
            return Wait(h => controller.CreateComplete += h,
                        () => controller.CreateDeployAsync(SubscriptionID, CertificatePath, ServiceName, DeploymentSlot,
                                                           DeployName, PackageUrl, ConfigFile, DeployName + " label", "create"));
        }

        /// <summary>
        /// Asserts success, so a test stops here if its slot already holds a deployment (the server
        /// answers 409) or if the configuration is refused.
        /// </summary>
        void CreateDeployment(string ServiceName, string DeploymentSlot, string DeployName)
        {
            ServiceControllerEventArgs e = Create(ServiceName, DeploymentSlot, DeployName, ConfigFile);
            Assert.Null(e.error);
            Assert.True(e.IsOperationSuccessful);
        }

        /// <summary>
        /// The user state is true for Production and false otherwise, which is how the empty-slot
        /// test expects false for Staging.
        /// </summary>
        ServiceControllerEventArgs GetDeployment(string ServiceName, string DeploymentSlot)
        {
            return Wait(h => controller.GetDeploymentPropertyComplete += h,
                        () => controller.GetDeploymentPropertyAsync(SubscriptionID, CertificatePath, ServiceName,
                                                                    DeploymentSlot, DeploymentSlot == "Production"));
        }

        ServiceControllerEventArgs UpdateStatus(string ServiceName, string DeploymentSlot, string Status)
        {
            return Wait(h => controller.UpdateDeploymentStatusComplete += h,
                        () => controller.UpdateDeploymentStatusAsync(SubscriptionID, CertificatePath, ServiceName,
                                                                     DeploymentSlot, Status, null));
        }

        /// <summary>
        /// The server keeps Configuration as the base64 the client sent, so decoding it as UTF-8
        /// gives back the text to compare with a file.
        /// </summary>
        static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        #endregion

        #region jobs

        [Fact]
        public void ConnectListsTheHostedServices()
        {
            ServiceControllerEventArgs e = Wait(h => controller.GetListHostServiceCompleted += h,
                                                () => controller.GetListHostServicesAsync(SubscriptionID, CertificatePath, "connect"));

            Assert.True(e.IsOperationSuccessful);
            Assert.Equal("connect", e.UserState);
            // services.xml must list ten hosted services with props first; the server answers them
            // in file order.
            Assert.Equal(10, e.ListHostService.Count);
            Assert.Equal("props", e.ListHostService[0].ServiceName);
            // The server builds each Url from its prefix, the subscription id and
            // /services/hostedservices/ plus the name, e.g. ManagementUrl +
            // "test-subscription/services/hostedservices/props".
            Assert.Equal(ConfigurationManager.AppSettings["ManagementUrl"] + SubscriptionID + "/services/hostedservices/props",
                         e.ListHostService[0].Url);
        }

        [Fact]
        public void ServicePropertiesWithEmbedDetailCarryTheDeployments()
        {
            // No other test creates in props, so this is its only deployment and Assert.Single
            // below holds.
            CreateDeployment("props", "Production", "props-v1");

            ServiceControllerEventArgs e = Wait(h => controller.GetHostServicePropertyCompleted += h,
                                                () => controller.GetHostServicePropertyAsync(SubscriptionID, CertificatePath, "props", true, null));

            Assert.True(e.IsOperationSuccessful);
            HostedServiceProperty property = e.HostServiceProperty;
            Assert.Equal("props", property.ServiceName);
            // services.xml holds the label as plain text and the server answers it base64-encoded,
            // so this expects the decoded text.
            Assert.Equal("Properties service", property.Label);
            Assert.Equal("West US", property.Location);
            Assert.Equal("props-group", property.AffinityGroup);
            Assert.Equal("Service with properties", property.Description);
            DeploymentProperty deployment = Assert.Single(property.DeploymentPropertyList);
            Assert.Equal("props-v1", deployment.Name);
            Assert.Equal("Production", deployment.DeploymentSlot);
            Assert.Equal("props-v1 label", deployment.Label);
            // Two instances, from the count="2" of the one role in ServiceConfiguration.cscfg.
            Assert.Equal(2, deployment.RoleInstanceList.Count);
        }

        [Fact]
        public void DeploymentPropertiesOfBothSlotsCarryTheRoleInstances()
        {
            CreateDeployment("slots", "Production", "slots-production");
            CreateDeployment("slots", "Staging", "slots-staging");

            // as DeploymentPropertyWindow.LoadProperties: both requests at once, told apart by UserState
            List<ServiceControllerEventArgs> results = WaitAll(2, h => controller.GetDeploymentPropertyComplete += h, delegate
            {
                controller.GetDeploymentPropertyAsync(SubscriptionID, CertificatePath, "slots", "Production", true);
                controller.GetDeploymentPropertyAsync(SubscriptionID, CertificatePath, "slots", "Staging", false);
            });

            foreach (ServiceControllerEventArgs e in results)
            {
                Assert.True(e.IsOperationSuccessful);
                // UserState is the bool passed in: true went with the Production call, false with
                // the Staging one.
                string slot = (bool)e.UserState ? "Production" : "Staging";
                DeploymentProperty deployment = e.DeploymentProperty;
                Assert.Equal(slot, deployment.DeploymentSlot);
                Assert.Equal("slots-" + slot.ToLower(), deployment.Name);
                // A deployment stays Suspended until its status is set to Running, so every
                // instance reads Stopped.
                Assert.Equal("Suspended", deployment.Status);
                // The Production Url is built on the service name and the Staging one on the
                // private id; either must be an absolute URI.
                Assert.True(Uri.IsWellFormedUriString(deployment.Url, UriKind.Absolute));
                Assert.Equal(new[] { "WebRole_IN_0", "WebRole_IN_1" }, deployment.RoleInstanceList.Select(r => r.InstanceName));
                Assert.All(deployment.RoleInstanceList, r => Assert.Equal("WebRole", r.RoleName));
                Assert.All(deployment.RoleInstanceList, r => Assert.Equal("Stopped", r.InstanceState));
            }
        }

        [Fact]
        public void CreateDeploysTheConfigurationFile()
        {
            // create-v1 goes into the empty Staging slot of create, with the label create-v1 label
            // and the user state create.
            ServiceControllerEventArgs e = Create("create", "Staging", "create-v1", ConfigFile);

            Assert.Null(e.error);
            Assert.True(e.IsOperationSuccessful);
            Assert.Equal("create", e.UserState);
            DeploymentProperty deployment = GetDeployment("create", "Staging").DeploymentProperty;
            Assert.Equal("create-v1", deployment.Name);
            Assert.Equal("create-v1 label", deployment.Label);
            // The server stores the base64 as received, so the decoded text matches the file only
            // if the controller sent the file's text encoded as UTF-8.
            Assert.Equal(File.ReadAllText(ConfigFile), Decode(deployment.Configuration));
            // the configuration file is closed again
            new FileStream(ConfigFile, FileMode.Open, FileAccess.Read, FileShare.None).Close();
        }

        [Fact]
        public void RunThenSuspendChangesTheStatusAndTheOperationSucceeds()
        {
            CreateDeployment("status", "Production", "status-v1");

            // run.RequestID is expected to be the id the server handed out for this change, which
            // the server then reports as Succeeded.
            ServiceControllerEventArgs run = UpdateStatus("status", "Production", "Running");
            Assert.True(run.IsOperationSuccessful);
            DeploymentProperty running = GetDeployment("status", "Production").DeploymentProperty;
            Assert.Equal("Running", running.Status);
            // While the deployment is Running, the server reports every instance as Ready.
            Assert.All(running.RoleInstanceList, r => Assert.Equal("Ready", r.InstanceState));

            ServiceControllerEventArgs operation = Wait(h => controller.GetOperationStatusComplete += h,
                                                        () => controller.GetOperationStatusAsync(SubscriptionID, CertificatePath, run.RequestID, null));
            Assert.True(operation.IsOperationSuccessful);
            Assert.Equal(run.RequestID, operation.OperationStatus.ID);
            Assert.Equal("Succeeded", operation.OperationStatus.Status);
            // The server writes HttpStatusCode as the number 200, and OperationStatus keeps it as
            // the string "200".
            Assert.Equal("200", operation.OperationStatus.HTTPCode);

            Assert.True(UpdateStatus("status", "Production", "Suspended").IsOperationSuccessful);
            Assert.Equal("Suspended", GetDeployment("status", "Production").DeploymentProperty.Status);
        }

        [Fact]
        public void DeleteEmptiesTheSlot()
        {
            CreateDeployment("delete", "Staging", "delete-v1");

            ServiceControllerEventArgs e = Wait(h => controller.DeleteDeploymentComplete += h,
                                                () => controller.DeleteDeploymentAsync(SubscriptionID, CertificatePath, "delete", "Staging", null));

            Assert.True(e.IsOperationSuccessful);
            // After the delete the server answers 404 for the slot, so the read fails.
            Assert.False(GetDeployment("delete", "Staging").IsOperationSuccessful);
        }

        [Fact]
        public void SwapExchangesTheDeploymentsOfTheSlots()
        {
            // blue goes to Production and green to Staging; the server swaps only when Production
            // names the deployment in Production and SourceDeployment the one in Staging.
            CreateDeployment("swap", "Production", "blue");
            CreateDeployment("swap", "Staging", "green");

            ServiceControllerEventArgs e = Wait(h => controller.SwapComplete += h,
                                                () => controller.SwapAsync(SubscriptionID, CertificatePath, "swap", "blue", "green", null));

            Assert.Null(e.error);
            Assert.True(e.IsOperationSuccessful);
            Assert.Equal("green", GetDeployment("swap", "Production").DeploymentProperty.Name);
            Assert.Equal("blue", GetDeployment("swap", "Staging").DeploymentProperty.Name);
        }

        [Fact]
        public void ChangeConfigurationSendsTheEditedText()
        {
            CreateDeployment("config", "Production", "config-v1");
            // Raising count from 2 to 3 should give three instances; replacing Hello with Grüße
            // checks that text beyond ASCII survives the base64 round trip, provided the file
            // contains Hello.
            string text = File.ReadAllText(ConfigFile).Replace("count=\"2\"", "count=\"3\"").Replace("Hello", "Grüße");

            ServiceControllerEventArgs e = Wait(h => controller.ChangeConfigFileComplete += h,
                                                () => controller.ChangeConfigurationFileAsync(SubscriptionID, CertificatePath, "config", "Production", text, null));

            Assert.Null(e.error);
            Assert.True(e.IsOperationSuccessful);
            DeploymentProperty deployment = GetDeployment("config", "Production").DeploymentProperty;
            Assert.Equal(text, Decode(deployment.Configuration));
            Assert.Equal(3, deployment.RoleInstanceList.Count);
        }

        [Fact]
        public void UpgradeReplacesTheLabelAndTheConfiguration()
        {
            CreateDeployment("upgrade", "Staging", "upgrade-v1");
            string upgradeFile = Path.GetTempFileName();
            // A temporary copy with count 1, which should leave one instance after the upgrade.
            File.WriteAllText(upgradeFile, File.ReadAllText(ConfigFile).Replace("count=\"2\"", "count=\"1\""));

            // string.Empty as the role to upgrade skips the server's role check, which runs only
            // for a non-empty name.
            ServiceControllerEventArgs e = Wait(h => controller.UpgradeDeploymentComplete += h,
                                                () => controller.UpgradeDeploymentAsync(SubscriptionID, CertificatePath, "upgrade", "Staging", "Auto",
                                                                                        PackageUrl, upgradeFile, "v2", string.Empty, null));

            Assert.Null(e.error);
            Assert.True(e.IsOperationSuccessful);
            ServiceControllerEventArgs upgraded = GetDeployment("upgrade", "Staging");
            Assert.Null(upgraded.error);
            Assert.Equal("v2", upgraded.DeploymentProperty.Label);
            Assert.Equal(File.ReadAllText(upgradeFile), Decode(upgraded.DeploymentProperty.Configuration));
            Assert.Single(upgraded.DeploymentProperty.RoleInstanceList);
            // the configuration file is closed again
            new FileStream(upgradeFile, FileMode.Open, FileAccess.Read, FileShare.None).Close();

            // the role to upgrade reaches the service, which refuses a role that the deployment lacks
            e = Wait(h => controller.UpgradeDeploymentComplete += h,
                     () => controller.UpgradeDeploymentAsync(SubscriptionID, CertificatePath, "upgrade", "Staging", "Auto",
                                                             PackageUrl, upgradeFile, "v3", "NoSuchRole", null));
            Assert.False(e.IsOperationSuccessful);
            // The server answers 400 BadRequest because the configuration has no role named
            // NoSuchRole.
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)Assert.IsType<WebException>(e.error).Response).StatusCode);
            // The server checks the role before touching the deployment, so the refused upgrade
            // leaves the label v2 from the first upgrade.
            Assert.Equal("v2", GetDeployment("upgrade", "Staging").DeploymentProperty.Label);
            File.Delete(upgradeFile);
        }

        #endregion

        #region error paths

        [Fact]
        public void AnEmptySlotComesBackWithoutDeploymentAndWithItsUserState()
        {
            // No test creates anything in empty, so its Staging slot answers 404.
            ServiceControllerEventArgs e = GetDeployment("empty", "Staging");

            Assert.False(e.IsOperationSuccessful);
            Assert.Null(e.DeploymentProperty);
            // false, because GetDeployment passes DeploymentSlot == "Production" as the user
            // state.
            Assert.Equal(false, e.UserState);
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)Assert.IsType<WebException>(e.error).Response).StatusCode);
        }

        [Fact]
        public void AnotherSubscriptionIsRefused()
        {
            // The server answers 403 ForbiddenError when the first path segment is not its
            // subscription id.
            ServiceControllerEventArgs e = Wait(h => controller.GetListHostServiceCompleted += h,
                                                () => controller.GetListHostServicesAsync("other-subscription", CertificatePath, null));

            Assert.False(e.IsOperationSuccessful);
            // On failure the list stays null rather than empty.
            Assert.Null(e.ListHostService);
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)Assert.IsType<WebException>(e.error).Response).StatusCode);
        }

        [Fact]
        public void CreateWithAMissingConfigurationFileFails()
        {
            // ConfigFile plus .missing does not exist, so the error is the file's
            // FileNotFoundException rather than a WebException.
            ServiceControllerEventArgs e = Create("empty", "Production", "missing-v1", ConfigFile + ".missing");

            Assert.False(e.IsOperationSuccessful);
            Assert.IsType<FileNotFoundException>(e.error);
            // Production of empty stays without a deployment, and the Staging slot that the
            // empty-slot test reads is untouched.
            Assert.False(GetDeployment("empty", "Production").IsOperationSuccessful);
        }

        [Fact]
        public void ChangeConfigurationWithTextThatIsNoServiceConfigurationFails()
        {
            CreateDeployment("badconfig", "Production", "badconfig-v1");

            // The server decodes this, fails to read it as XML and refuses the change with 400
            // InvalidConfiguration.
            ServiceControllerEventArgs e = Wait(h => controller.ChangeConfigFileComplete += h,
                                                () => controller.ChangeConfigurationFileAsync(SubscriptionID, CertificatePath, "badconfig", "Production",
                                                                                              "not a service configuration", null));

            Assert.False(e.IsOperationSuccessful);
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)Assert.IsType<WebException>(e.error).Response).StatusCode);
            // The refused change leaves the configuration that CreateDeployment sent.
            Assert.Equal(File.ReadAllText(ConfigFile), Decode(GetDeployment("badconfig", "Production").DeploymentProperty.Configuration));
        }

        #endregion
    }
}
