/*
 * Runs the main window. On load it opens the connection dialog, and when the hosted-service list
 * arrives it builds a tree with a service-properties node and a deployment-properties node under
 * each service. Clicking those nodes changes the panel in MainGrid's cell at row 1, column 1: it
 * either fetches service properties through the shared ServiceController or places a
 * DeploymentPropertyWindow there. Controller results come back through completion events that
 * switch to the UI thread, hide the busy mask shown when the request started and report any error
 * in a message box. Deployment-property results are paired by slot before a panel is built from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Entities;
using ServiceController;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for StartingPage.xaml
    /// </summary>
    public partial class StartingPage : Window
    {
        #region VARIABLES
        ConnectionWindow connectionWindow;
        ServiceController.ServiceController serviceController;
        List<HostedService> HostedServiceList;
        /// <summary>
        /// Each flag is set when that slot's deployment-property result arrives. The panel is built
        /// only when both are true, and then both are cleared for the next pair.
        /// </summary>
        bool IsProductionPropertyComplete;
        bool IsStagingPropertyComplete;
        HostedServiceProperty ServiceProperty;
        DeploymentProperty StagingDeploymentProperty;
        DeploymentProperty ProductionDeploymentProperty;
        /// <summary>
        /// Each handler that adds hsp1 or dpWindow to MainGrid first removes both, so only the
        /// newest panel sits in the shared cell.
        /// </summary>
        DeploymentPropertyWindow dpWindow;
        HostServiceProperty1 hsp1;
        /// <summary>
        /// Name of the service whose deployment properties were last requested. It is passed to the
        /// DeploymentPropertyWindow built once both slots have arrived.
        /// </summary>
        string ServiceName;
        Storyboard startbusy;
        Storyboard stopbusy;
        #endregion
        public StartingPage()
        {
            InitializeComponent();
            HostedServiceList = new List<HostedService>();
            ServiceProperty = new HostedServiceProperty();
            serviceController = new ServiceController.ServiceController();
            // Subscribed in the constructor, before Loaded opens the connection dialog that starts
            // the first request, so that request's completion reaches this window.
            serviceController.GetListHostServiceCompleted += new ServiceController.ServiceControllerEventHandler(serviceController_GetListHostServiceCompleted);
            serviceController.GetHostServicePropertyCompleted += new ServiceController.ServiceControllerEventHandler(serviceController_GetHostServicePropertyCompleted);
            serviceController.GetDeploymentPropertyComplete += new ServiceController.ServiceControllerEventHandler(serviceController_GetDeploymentPropertyComplete);
            ServiceName = string.Empty;
            this.Loaded += new RoutedEventHandler(StartingPage_Loaded);
            // FindResource throws if the key is not found, so both storyboards must be defined in
            // the window's resources.
            startbusy = (Storyboard)this.FindResource("StartBusy");
            stopbusy = (Storyboard)this.FindResource("StopBusy");
        }

        #region ASYNC CALL BACKS
        void serviceController_GetDeploymentPropertyComplete(object sender, ServiceController.ServiceControllerEventArgs e)
        {

            // The delegate touches controls, so it runs on the window's dispatcher. Invoke blocks
            // the thread that raised the event until the delegate finishes.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate
            {

                // The current panel is removed on every result, so after the first slot of a pair
                // arrives the cell stays empty until the second one arrives.
                MainGrid.Children.Remove(hsp1);
                MainGrid.Children.Remove(dpWindow);
                HideMask();
                if (e.error != null)
                    MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                {
                    // Any slot other than exactly "Staging" is treated as production.
                    if (e.DeploymentProperty.DeploymentSlot.Equals("Staging"))
                    {
                        IsStagingPropertyComplete = true;
                        StagingDeploymentProperty = e.DeploymentProperty;
                    }
                    else
                    {
                        IsProductionPropertyComplete = true;
                        ProductionDeploymentProperty = e.DeploymentProperty;
                    }
                    // Example: Staging arrives first, so staging is true, production is false and
                    // nothing is built. Production then arrives, both flags are true, both are
                    // reset, and a window holding both results is added.
                    if (IsProductionPropertyComplete && IsStagingPropertyComplete)
                    {
                        IsStagingPropertyComplete = false;
                        IsProductionPropertyComplete = false;
                        dpWindow = new DeploymentPropertyWindow(ProductionDeploymentProperty, StagingDeploymentProperty, ServiceName);
                        dpWindow.SetValue(Grid.RowProperty, 1);
                        dpWindow.SetValue(Grid.ColumnProperty, 1);
                        MainGrid.Children.Add(dpWindow);
                    }
                }
            }));
        }
        void serviceController_GetStorageAccountPropertyCompleted(object sender, ServiceController.ServiceControllerEventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate
                {
                    HideMask();
                    if (e.error != null)
                        MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    else
                    {
                    }
                }));
        }
        void serviceController_GetHostServicePropertyCompleted(object sender, ServiceController.ServiceControllerEventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                  delegate
                  {
                      HideMask();
                      MainGrid.Children.Remove(hsp1);
                      MainGrid.Children.Remove(dpWindow);

                      if (e.error != null)
                          MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                      else
                      {
                          // The result replaces the stored property, and a new panel is built from
                          // it in row 1, column 1.
                          this.ServiceProperty = e.HostServiceProperty;
                          hsp1 = new HostServiceProperty1(this.ServiceProperty);
                          hsp1.SetValue(Grid.RowProperty, 1);
                          hsp1.SetValue(Grid.ColumnProperty, 1);
                          MainGrid.Children.Add(hsp1);

                      }
                  }));
        }
        void serviceController_GetListHostServiceCompleted(object sender, ServiceController.ServiceControllerEventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                 delegate
                 {
                     HideMask();
                     if (e.error != null)
                         MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                     else
                     {
                         // The returned list replaces the field. The "Disconnect" caption is what
                         // ButtonConnect_Click tests to decide whether a click disconnects or
                         // connects.
                         HostedServiceList = e.ListHostService;
                         SetTreeView(HostedServiceList);
                         ButtonConnect.Content = "Disconnect";
                     }
                 }));
        }
        #endregion

        #region PRIVATE FUNCTION
        /// <summary>
        /// Each service gets a top-level node headed by its name with two child nodes. The child
        /// click handlers read the service name back from the parent's Header. Nodes are appended,
        /// and only a disconnect clears the tree.
        /// </summary>
        void SetTreeView(List<HostedService> List)
        {
            foreach (HostedService item in List)
            {
                TreeViewItem trItem;

                trItem = new TreeViewItem();

                trItem.Header = item.ServiceName;

                //Creating Service Property item
                TreeViewItem ServiceProperty = new TreeViewItem();
                ServiceProperty.Header = "Service Properties";
                ServiceProperty.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(ServiceProperty_MouseLeftButtonUp);
                trItem.Items.Add(ServiceProperty);

                //Creating Deployment Property items
                TreeViewItem DeploymentProperties = new TreeViewItem();
                DeploymentProperties.Header = "Deployment Properties";
                DeploymentProperties.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(DeploymentProperty_MouseLeftButtonUp);

                trItem.Items.Add(DeploymentProperties);

                // A copy holding only ServiceName and Url is appended to the app-wide list.
                App.HostedServiceList.Add(new HostedService { ServiceName = item.ServiceName, Url = item.Url });
                TreeViewHostService.Items.Add(trItem);
                
            }
        }
        #endregion

        #region WINDOW EVENT HANDLER
        /// <summary>
        /// The flags are reset before any request. ShowDialog blocks until the dialog closes, and
        /// true means the list request has started, so the mask stays up until
        /// GetListHostServiceCompleted hides it.
        /// </summary>
        void StartingPage_Loaded(object sender, RoutedEventArgs e)
        {
            IsProductionPropertyComplete = false;
            IsStagingPropertyComplete = false;
            connectionWindow = new ConnectionWindow(serviceController);
            connectionWindow.Owner = this;
            bool? showDialogResult = connectionWindow.ShowDialog();
            if (showDialogResult == true)
            {
                ShowMask();
            }
        }
        #endregion

        #region CONTROL EVENTHANDLER
        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            // The caption is set to "Disconnect" only after a successful list load. Any other
            // caption opens the connection dialog.
            if (ButtonConnect.Content.Equals("Disconnect"))
            {
                if (MessageBox.Show("Are you sure you want to disconnect ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // A disconnect clears only the tree and the panel. App.SubscriptionID,
                    // App.CertificatePath and App.HostedServiceList keep their values.
                    this.TreeViewHostService.Items.Clear();
                    ButtonConnect.Content = "Connect";
                    MainGrid.Children.Remove(hsp1);
                    MainGrid.Children.Remove(dpWindow);
                }
            }
            else
            {
                connectionWindow = new ConnectionWindow(this.serviceController);
                connectionWindow.Owner = this;
                bool? showDialogResult = connectionWindow.ShowDialog();
                if (showDialogResult == true)
                {
                    ShowMask();
                }
            }
        }
        private void ServiceProperty_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            // The clicked child's Parent is the service node, whose Header holds the service name
            // set in SetTreeView.
            TreeViewItem trParent = (TreeViewItem)item.Parent;
            if (trParent != null)
            {
                // The mask is shown before the asynchronous call and hidden in
                // serviceController_GetHostServicePropertyCompleted.
                ShowMask();
                serviceController.GetHostServicePropertyAsync(App.SubscriptionID, App.CertificatePath, trParent.Header.ToString(), true, null);
            }
        }

        void DeploymentProperty_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;

            TreeViewItem trParent = (TreeViewItem)item.Parent;
            // Stored so the paired deployment-property results can be shown under this service's
            // name.
            ServiceName = trParent.Header.ToString();
            // another service's properties are requested, so a slot left over from an earlier
            // pair with a failed slot must not complete the next pair
            IsProductionPropertyComplete = false;
            IsStagingPropertyComplete = false;
            if (trParent != null)
            {
                MainGrid.Children.Remove(hsp1);
                MainGrid.Children.Remove(dpWindow);
                // Built from the service name alone, with no property data. The completion handler
                // instead builds the window with both slots' results.
                dpWindow = new DeploymentPropertyWindow(ServiceName);
                dpWindow.SetValue(Grid.RowProperty, 1);
                dpWindow.SetValue(Grid.ColumnProperty, 1);
                MainGrid.Children.Add(dpWindow);
            }
            
        }
        #endregion

        #region
        /// <summary>
        /// Reverses ShowMask: it stops the start animation, plays the stop animation and collapses
        /// the overlay border.
        /// </summary>
        void HideMask()
        {
            startbusy.Stop();
            stopbusy.Begin();
            border2_Copy.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Called before each asynchronous request. The matching HideMask runs in that request's
        /// completion handler.
        /// </summary>
        void ShowMask()
        {
            border2_Copy.Visibility = Visibility.Visible;
            startbusy.Begin();
        }
        private void ButtonAboutUs_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a web address opens it through the shell.
            System.Diagnostics.Process.Start("www.hostedservicesmanager.example/?r=ashm");
        }
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.hostedservicesmanager.example/Docs/AzureHostedServicesManager.UserGuide.pdf");
        }
        #endregion
    }

    public static class HelperClass
    {
        /// <summary>
        /// Decodes Base64 and reads the bytes as UTF-8, as ChangeConfigFile encodes the text.
        /// Example: "SGk=" becomes "Hi". Invalid Base64 throws FormatException.
        /// </summary>
        public static string ConvertBase64toString(string s1)
        {
            byte[] b = Convert.FromBase64String(s1);
            s1 = System.Text.Encoding.UTF8.GetString(b);
            return s1;
        }
    }
}
