/*
 * Shows the Production and Staging deployments of one hosted service side by side and lets the
 * user suspend, run, delete, swap, upgrade, configure or create them through an asynchronous
 * ServiceController. Each action shows a busy mask and starts an async call. The matching
 * completion handler then moves back to the UI thread with Dispatcher.Invoke, hides the mask,
 * reports the result and reloads both slots. LoadProperties sends one property request per slot,
 * and GetDeploymentCount counts the replies so the mask is hidden only after both have arrived.
 * The two DeploymentProperty fields hold the latest data per slot, with null meaning the slot has
 * no deployment, and the Set...DeploymentProperty methods render them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ServiceController;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using Entities;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for DeploymentPropertyWindow.xaml
    /// </summary>
    public partial class DeploymentPropertyWindow : UserControl
    {
        /// <summary>
        /// Latest Production slot data, or null when the last fetch for that slot failed; the
        /// Production buttons and ButtonSwap read it.
        /// </summary>
        DeploymentProperty ProductionProperty;
        /// <summary>
        /// Latest Staging slot data, or null when the last fetch for that slot failed; the Staging
        /// buttons and ButtonSwap read it.
        /// </summary>
        DeploymentProperty StagingProperty;
        ServiceController.ServiceController serviceController;
        String ServiceName;
        /// <summary>
        /// Number of GetDeploymentProperty replies received since the last pair was completed; it
        /// is reset to 0 once it reaches 2.
        /// </summary>
        int GetDeploymentCount;
        /// <summary>
        /// Id read by GetOperationStatus; while it is null that method starts no status query.
        /// </summary>
        String RequestID;

        /// <summary>
        /// Busy animations looked up by key from the control's resources; ShowMask begins
        /// startbusy, and HideMask stops it and then plays stopbusy.
        /// </summary>
        System.Windows.Media.Animation.Storyboard startbusy;
        System.Windows.Media.Animation.Storyboard stopbusy;


        /// <summary>
        /// Takes initial slot data but subscribes only four completion events; the operation-status
        /// and host-service-property handlers are wired only by the single-argument constructor.
        /// FindResource throws if the StartBusy or StopBusy resources are not defined.
        /// </summary>
        public DeploymentPropertyWindow(DeploymentProperty _ProductionProperty, DeploymentProperty _StagingProperty, string _ServiceName)
        {
            InitializeComponent();
            ServiceName = _ServiceName;
            ProductionProperty = _ProductionProperty;
            StagingProperty = _StagingProperty;
            serviceController = new ServiceController.ServiceController();
            serviceController.GetDeploymentPropertyComplete += new ServiceControllerEventHandler(serviceController_GetDeploymentPropertyComplete);
            serviceController.UpdateDeploymentStatusComplete += new ServiceControllerEventHandler(serviceController_UpdateDeploymentStatusComplete);
            serviceController.DeleteDeploymentComplete += new ServiceControllerEventHandler(serviceController_DeleteDeploymentComplete);
            serviceController.SwapComplete += new ServiceControllerEventHandler(serviceController_SwapComplete);
            this.Loaded += new RoutedEventHandler(DeploymentPropertyWindow_Loaded);
            startbusy = (System.Windows.Media.Animation.Storyboard)FindResource("StartBusy");
            stopbusy = (System.Windows.Media.Animation.Storyboard)FindResource("StopBusy");
        }

        /// <summary>
        /// Wires all six completion handlers before Loaded fires, because Loaded calls
        /// LoadProperties and its replies need a subscribed handler. The slot fields stay null
        /// until the first replies arrive.
        /// </summary>
        public DeploymentPropertyWindow( string _ServiceName)
        {
            InitializeComponent();
            serviceController = new ServiceController.ServiceController();
            serviceController.GetDeploymentPropertyComplete += new ServiceControllerEventHandler(serviceController_GetDeploymentPropertyComplete);
            serviceController.UpdateDeploymentStatusComplete += new ServiceControllerEventHandler(serviceController_UpdateDeploymentStatusComplete);
            serviceController.DeleteDeploymentComplete += new ServiceControllerEventHandler(serviceController_DeleteDeploymentComplete);
            serviceController.SwapComplete += new ServiceControllerEventHandler(serviceController_SwapComplete);
            serviceController.GetOperationStatusComplete += new ServiceControllerEventHandler(serviceController_GetOperationStatusComplete);
            serviceController.GetHostServicePropertyCompleted +=new ServiceControllerEventHandler(serviceController_GetHostServicePropertyCompleted);
            ServiceName = _ServiceName;
            this.Loaded += new RoutedEventHandler(DeploymentPropertyWindow_Loaded);
            GetDeploymentCount = 0;
            startbusy = (System.Windows.Media.Animation.Storyboard)FindResource("StartBusy");
            stopbusy = (System.Windows.Media.Animation.Storyboard)FindResource("StopBusy");
        }

        /// <summary>
        /// Updates only the status texts and the slot fields, not the full panels. Both texts are
        /// cleared first, so a slot missing from the list shows blank. An entry whose slot is
        /// exactly "Staging" goes to Staging and any other slot goes to Production, and if two
        /// entries map to the same slot the later one wins.
        /// </summary>
        void serviceController_GetHostServicePropertyCompleted(object sender, ServiceControllerEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                if (e.IsOperationSuccessful)
                {
                    TextBlockProductionStatus.Text = "";
                    TextBlockStagingStatus.Text = "";
                    for (int i = 0; i < e.HostServiceProperty.DeploymentPropertyList.Count; i++)
                    {
                        if (e.HostServiceProperty.DeploymentPropertyList[i].DeploymentSlot.Equals("Staging"))
                        {
                            TextBlockStagingStatus.Text = e.HostServiceProperty.DeploymentPropertyList[i].Status;
                            StagingProperty = e.HostServiceProperty.DeploymentPropertyList[i];
                        }
                        else
                        {
                            TextBlockProductionStatus.Text = e.HostServiceProperty.DeploymentPropertyList[i].Status;
                            ProductionProperty = e.HostServiceProperty.DeploymentPropertyList[i];
                        }
                    }
                }
            }));    
        }        

        /// <summary>
        /// Runs once per slot request from LoadProperties. The counter is incremented on the UI
        /// thread, so the two replies are processed one after the other.
        /// </summary>
        void serviceController_GetDeploymentPropertyComplete(object sender, ServiceControllerEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                lock (this)
                {
                    GetDeploymentCount++;
                }

                // On success the reply's own DeploymentSlot string picks the slot to update and
                // render.
                if (e.IsOperationSuccessful)
                {
                    if (e.DeploymentProperty.DeploymentSlot.Equals("Staging"))
                    {
                        StagingProperty = e.DeploymentProperty;
                        SetStagingDeploymentProperty();
                    }
                    else
                    {
                        ProductionProperty = e.DeploymentProperty;
                        SetProductionDeploymentProperty();
                    }
                }
                else
                {
                    // On failure UserState is the flag passed by LoadProperties: true for the
                    // Production request, false for Staging. That slot is set to null and rendered
                    // in its empty, create-deployment state.
                    if ((Boolean)e.UserState)
                    {
                        ProductionProperty = null;
                        SetProductionDeploymentProperty();
                    }
                    else
                    {
                        StagingProperty = null;
                        SetStagingDeploymentProperty();
                    }
                }

                // Example: Production succeeds and Staging fails. The first reply makes the count
                // 1, the second makes it 2, the mask hides and the count resets, and ButtonSwap
                // stays hidden because StagingProperty is null. The Set methods only ever hide
                // ButtonSwap, so it is shown only here, once both slots are known to exist.
                if (GetDeploymentCount == 2)
                {
                    HideMask();
                    GetDeploymentCount = 0;
                    if (StagingProperty != null && ProductionProperty != null)
                    {
                        ButtonSwap.Visibility = System.Windows.Visibility.Visible;
                    }    
                }
            }));
        }

        /// <summary>
        /// Reports the result of a GetOperationStatusAsync query in a message box, showing either
        /// the error text or the returned status string; it does not touch the mask or reload.
        /// </summary>
        void serviceController_GetOperationStatusComplete(object sender, ServiceControllerEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                if (!e.IsOperationSuccessful)
                {
                    MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(e.OperationStatus.Status);
                }
            }));    
        }

        /// <summary>
        /// Handles the reply to ButtonSwap_Click. The mask is hidden first so a failure does not
        /// leave the UI blocked; a null e.error counts as success, and success triggers a fresh
        /// load of both slots.
        /// </summary>
        void serviceController_SwapComplete(object sender, ServiceControllerEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                HideMask();
                if (e.error != null)
                {
                    MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Swap operation completed successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    LoadProperties();
                }
            }));
        }

        /// <summary>
        /// Handles the reply to either delete button. The mask is hidden before reporting, and
        /// after a successful delete the reload brings back a null property for that slot, which
        /// switches it to its create-deployment view.
        /// </summary>
        void serviceController_DeleteDeploymentComplete(object sender, ServiceControllerEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                HideMask();
                if (e.error != null)
                {
                    MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Deployment deleted successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    LoadProperties();
                }
            }));
        }

        /// <summary>
        /// Handles the reply to a Run or Suspend request. After success the reload fetches the new
        /// status, which in turn flips the status button's label between Run and Suspend.
        /// </summary>
        void serviceController_UpdateDeploymentStatusComplete(object sender, ServiceControllerEventArgs e)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                HideMask();
                if (e.error != null)
                {
                    MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Deployment status updated successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    LoadProperties();
                }     
            }));
        }

        /// <summary>
        /// First load of both slots, started when the control is shown.
        /// </summary>
        void DeploymentPropertyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadProperties();
        }

        /// <summary>
        /// Shows the mask and fires the Production and Staging requests without waiting; the last
        /// argument comes back as UserState and tells the completion handler which slot failed when
        /// a request fails. The mask stays up until both replies have been counted.
        /// </summary>
        private void LoadProperties()
        {
            ShowMask();
            serviceController.GetDeploymentPropertyAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Production", true);
            serviceController.GetDeploymentPropertyAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Staging", false);
        }

        /// <summary>
        /// Renders the Staging panel. A non-null property shows its details and the action buttons;
        /// null clears every field, hides the actions and ButtonSwap, and shows only the
        /// create-deployment button.
        /// </summary>
        private void SetStagingDeploymentProperty()
        {
            if (StagingProperty != null)
            {
                // Running allows Suspend and disables Delete, while Suspended offers Run and
                // enables Delete. Any other status leaves the button label and Delete state as
                // they were.
                if (StagingProperty.Status.Equals("Running"))
                {
                    ButtonStagingStatus.Content = "Suspend";
                    BtnStagingDelete.IsEnabled = false;
                }

                if (StagingProperty.Status.Equals("Suspended"))
                {
                    ButtonStagingStatus.Content = "Run";
                    BtnStagingDelete.IsEnabled = true;
                }
                
                DataGridStagingRoleList.ItemsSource = StagingProperty.RoleInstanceList;
                // A null Url keeps the previous URL text and link. A non-null value must be an
                // absolute URI, or new Uri throws UriFormatException.
                if (StagingProperty.Url != null)
                {
                    TextBoxStagingURL.Text = StagingProperty.Url;
                    Uri uri = new Uri( StagingProperty.Url);
                    LinkStaging.NavigateUri = uri;
                }

                TextBlockStagingID.Text = StagingProperty.PrivateID;
                TextBlockStagingDeploymentName.Text = StagingProperty.Name;
                // Pack URI of an image resource compiled into the WpfApplication2 assembly.
                ImageStaging.Source = new BitmapImage(new Uri("/WpfApplication2;component/images/DeployPic.jpg", UriKind.Relative));
                TextBlockStagingStatus.Text = StagingProperty.Status;                
                TextBoxStagingLabel.Text = StagingProperty.Label;
                
                ButtonStagingUpgrade.Visibility = Visibility.Visible;
                ButtonStagingStatus.Visibility = Visibility.Visible;
                BtnStagingDelete.Visibility = Visibility.Visible;
                BtnStagingConfigure.Visibility = Visibility.Visible;
                BtnStagingCreateDeploy.Visibility = Visibility.Hidden;
                BtnStagingRefresh.Visibility = Visibility.Visible;
            }
            else
            {
                ImageStaging.Source = new BitmapImage(new Uri("/WpfApplication2;component/images/CreateDeploy.jpg", UriKind.Relative));
                TextBoxStagingURL.Text = "";
                TextBlockStagingDeploymentName.Text = "";
                TextBlockStagingStatus.Text = "";
                TextBlockStagingID.Text = "";
                TextBoxStagingLabel.Text = "";
                DataGridStagingRoleList.ItemsSource = null;
                ButtonSwap.Visibility = Visibility.Hidden;

                ButtonStagingUpgrade.Visibility = Visibility.Hidden;
                ButtonStagingStatus.Visibility = Visibility.Hidden;
                BtnStagingDelete.Visibility = Visibility.Hidden;
                BtnStagingConfigure.Visibility = Visibility.Hidden;
                BtnStagingCreateDeploy.Visibility = Visibility.Visible;
                BtnStagingRefresh.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Renders the Production panel with the same rules as the Staging one: details and actions
        /// for a property, or cleared fields, a hidden ButtonSwap and only the create button for
        /// null.
        /// </summary>
        private void SetProductionDeploymentProperty()
        {
            if (ProductionProperty != null)
            {
                // Same status-to-button rule as Staging: Running disables Delete and offers
                // Suspend, Suspended enables Delete and offers Run.
                if (ProductionProperty.Status.Equals("Running"))
                {
                    BtnProductionDelete.IsEnabled = false;
                    ButtonProductionStatus.Content = "Suspend";
                }  

                if (ProductionProperty.Status.Equals("Suspended"))
                {
                    ButtonProductionStatus.Content = "Run";
                    BtnProductionDelete.IsEnabled = true;
                }
                
                DataGridProductionRoleList.ItemsSource = ProductionProperty.RoleInstanceList;
                // The link's NavigateUri is set only when a Url exists; an invalid string throws
                // here.
                if (ProductionProperty.Url != null)
                {
                    TextBoxProductionURL.Text = ProductionProperty.Url;
                    Uri uri = new Uri(ProductionProperty.Url);
                    LinkProduction.NavigateUri = uri;
                }
                TextBlockProductionID.Text = ProductionProperty.PrivateID;
                TextBoxProductionLabel.Text = ProductionProperty.Label;
                TextBlockProductionDeploymentName.Text = ProductionProperty.Name;
                TextBlockProductionStatus.Text = ProductionProperty.Status;                                
                ImageProduction.Source = new BitmapImage(new Uri("/WpfApplication2;component/images/DeployPic.jpg", UriKind.Relative));

                ProductionUpgrade.Visibility = Visibility.Visible;
                ButtonProductionStatus.Visibility = Visibility.Visible;
                ButtonProductionConfigure.Visibility = Visibility.Visible;
                BtnProductionDelete.Visibility = Visibility.Visible;
                BtnProductionCreateDeploy.Visibility = Visibility.Hidden;
                BtnProductionRefresh.Visibility = Visibility.Visible;
            }
            else
            {
                ImageProduction.Source = new BitmapImage(new Uri("/WpfApplication2;component/images/CreateDeploy.jpg", UriKind.Relative));
                TextBlockProductionStatus.Text = "";
                TextBlockProductionDeploymentName.Text = "";
                DataGridProductionRoleList.ItemsSource = null;
                TextBoxProductionURL.Text = "";
                TextBlockProductionID.Text = "";
                TextBoxProductionLabel.Text = "";
                ButtonSwap.Visibility = Visibility.Hidden;

                BtnProductionCreateDeploy.Visibility = Visibility.Visible;
                ProductionUpgrade.Visibility = Visibility.Hidden;
                ButtonProductionStatus.Visibility = Visibility.Hidden;
                ButtonProductionConfigure.Visibility = Visibility.Hidden;
                BtnProductionDelete.Visibility = Visibility.Hidden;
                BtnProductionRefresh.Visibility = Visibility.Hidden;
            }
        }
             
        /// <summary>
        /// Toggles the Production slot between Running and Suspended. ProductionProperty is not
        /// changed until the reload, so the two status tests below read the same value and at most
        /// one request is sent. Suspending asks for confirmation and resuming does not. Any other
        /// status shows a retry message and reloads to pick up the current state.
        /// </summary>
        private void ButtonProductionStatus_Click(object sender, RoutedEventArgs e)
        {
            string status = string.Empty;
            if (ProductionProperty.Status.Equals("Running") || ProductionProperty.Status.Equals("Suspended"))
            {
                if (ProductionProperty.Status.Equals("Running"))
                {
                    if (MessageBox.Show("Are you sure you want to suspend this hosted service ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        status = "Suspended";
                        ShowMask();
                        serviceController.UpdateDeploymentStatusAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Production", status, null);
                    }
                }

                if (ProductionProperty.Status.Equals("Suspended"))
                {
                    status = "Running";
                    ShowMask();
                    serviceController.UpdateDeploymentStatusAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Production", status, null);
                }
            }
            else
            {
                MessageBox.Show("No action can be performed at this time. Please try your request in a while.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                LoadProperties();
            }
        }

        /// <summary>
        /// Same toggle for the Staging slot: a confirmed Suspend when Running, an immediate Run
        /// when Suspended, and otherwise a retry message followed by a reload.
        /// </summary>
        private void ButtonStagingStatus_Click(object sender, RoutedEventArgs e)
        {
            string status = string.Empty;
            if (StagingProperty.Status.Equals("Running") || StagingProperty.Status.Equals("Suspended"))
            {
                if (StagingProperty.Status.Equals("Running"))
                {
                    if (MessageBox.Show("Are you sure you want to suspend this hosted service ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        status = "Suspended";
                        ShowMask();
                        serviceController.UpdateDeploymentStatusAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Staging", status, null);
                    }    
                }

                if (StagingProperty.Status.Equals("Suspended"))
                {
                    status = "Running";
                    ShowMask();
                    serviceController.UpdateDeploymentStatusAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Staging", status, null);
                }
            }
            else
            {
                MessageBox.Show("No action can be performed at this time. Please try your request in a while.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                LoadProperties();
            }
        }

        /// <summary>
        /// Opens the configure dialog modally over this control's window; only a true DialogResult
        /// triggers a reload, and a false or null result leaves the panels untouched.
        /// </summary>
        private void BtnStagingConfigure_Click(object sender, RoutedEventArgs e)
        {
            ConfigureWindow configureWindow = new ConfigureWindow(StagingProperty, ServiceName);
            configureWindow.Owner = Window.GetWindow(this);
            bool? Configure = configureWindow.ShowDialog();
            if (Configure == true)
            {
                LoadProperties();
            }
        }

        /// <summary>
        /// The mask is shown only after confirmation, so answering No starts no request. The reply
        /// is handled by serviceController_DeleteDeploymentComplete.
        /// </summary>
        private void BtnStagingDelete_Click(object sender, RoutedEventArgs e)
        {
           if(MessageBox.Show("Are you sure you want to delete this deployment ?", "Delete Deployment", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ShowMask();
                serviceController.DeleteDeploymentAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Staging", null);
            }   
        }

        /// <summary>
        /// Modal upgrade dialog for the Staging slot; a reload follows only when it returns true.
        /// </summary>
        private void ButtonStagingUpgrade_Click(object sender, RoutedEventArgs e)
        {
            UpgradeDeploymentWindow upgradeDeploymentWindow = new UpgradeDeploymentWindow(StagingProperty, ServiceName);
            upgradeDeploymentWindow.Owner = Window.GetWindow(this);
            bool? Upgrade = upgradeDeploymentWindow.ShowDialog();
            if (Upgrade == true)
            {
                LoadProperties();
            }
        }

        /// <summary>
        /// Passes both deployment names to SwapAsync, so both slot fields must be non-null.
        /// ButtonSwap is made visible only when both are loaded.
        /// </summary>
        private void ButtonSwap_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to swap deployments ?", "Swap Deployments", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ShowMask();
                serviceController.SwapAsync(App.SubscriptionID, App.CertificatePath, ServiceName, ProductionProperty.Name, StagingProperty.Name, null);
            }    
        }

        /// <summary>
        /// Opens the clicked deployment URL in the shell's default handler. Setting Handled stops
        /// the hyperlink from also trying to navigate inside the WPF control.
        /// </summary>
        private void HandleRequestNavigate(Object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        
        /// <summary>
        /// Modal upgrade dialog for the Production slot; a reload follows only when it returns
        /// true.
        /// </summary>
        private void ProductionUpgrade_Click(object sender, RoutedEventArgs e)
        {
            UpgradeDeploymentWindow upgradeDeploymentWindow = new UpgradeDeploymentWindow(ProductionProperty, ServiceName);
            upgradeDeploymentWindow.Owner = Window.GetWindow(this);
            bool? Upgrade = upgradeDeploymentWindow.ShowDialog();
            if (Upgrade == true)
            {
                LoadProperties();
            }    
        }

        /// <summary>
        /// Modal configure dialog for the Production slot; a reload follows only when it returns
        /// true.
        /// </summary>
        private void ButtonProductionConfigure_Click(object sender, RoutedEventArgs e)
        {
            ConfigureWindow configureWindow = new ConfigureWindow(ProductionProperty, ServiceName);
            configureWindow.Owner = Window.GetWindow(this);
            bool? Configure = configureWindow.ShowDialog();
            if (Configure == true)
            {
                LoadProperties();
            }    
        }

        /// <summary>
        /// Confirmed delete of the Production deployment; the mask is cleared by
        /// serviceController_DeleteDeploymentComplete.
        /// </summary>
        private void BtnProductionDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete this deployment ?", "Delete Deployment", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                ShowMask();
                serviceController.DeleteDeploymentAsync(App.SubscriptionID, App.CertificatePath, ServiceName, "Production", null);
            }  
        }

        /// <summary>
        /// Opens the create dialog targeted at the Staging slot and reloads only when it returns
        /// true.
        /// </summary>
        private void BtnStagingCreateDeploy_Click(object sender, RoutedEventArgs e)
        {
            CreateDeployWindow createDeployWindow = new CreateDeployWindow(ServiceName, "Staging");
            createDeployWindow.Owner = Window.GetWindow(this);
            bool? Create = createDeployWindow.ShowDialog();
            if(Create == true)
            {
                LoadProperties();
            }
        }

        /// <summary>
        /// Opens the create dialog targeted at the Production slot and reloads only when it returns
        /// true.
        /// </summary>
        private void BtnProductionCreateDeploy_Click(object sender, RoutedEventArgs e)
        {
            CreateDeployWindow createDeployWindow = new CreateDeployWindow(ServiceName, "Production");
            createDeployWindow.Owner = Window.GetWindow(this);
            bool? Create = createDeployWindow.ShowDialog();                     
            if(Create == true)
            {
                LoadProperties();
            }
        }

        /// <summary>
        /// Returns true when there is no RequestID to query. Otherwise it starts an async status
        /// query, whose result appears in serviceController_GetOperationStatusComplete, and returns
        /// false.
        /// </summary>
        private bool GetOperationStatus()
        {
            if (RequestID != null)
            {
                serviceController.GetOperationStatusAsync(App.SubscriptionID, App.CertificatePath, RequestID, null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops the start animation before playing the stop animation, then hides the blocking
        /// border so the panels take input again.
        /// </summary>
        private void HideMask()
        {
            startbusy.Stop();
            stopbusy.Begin();
            border2_Copy.Visibility = Visibility.Hidden;
        }          

        /// <summary>
        /// Makes the border visible before starting the animation, so clicks are blocked from the
        /// moment a request is sent.
        /// </summary>
        private void ShowMask()
        {
            border2_Copy.Visibility = Visibility.Visible;
            startbusy.Begin();
        }

        /// <summary>
        /// Manual reload of both slots; it goes through the same mask and two-reply counting as the
        /// initial load.
        /// </summary>
        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadProperties();
        }
    }
}
