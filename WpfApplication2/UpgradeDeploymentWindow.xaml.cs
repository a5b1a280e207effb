/*
 * Upgrades one slot of a hosted service. It checks that a package URL, a configuration file path
 * and a label are filled in, then starts an upgrade through its own ServiceController using the
 * stored subscription ID and certificate path. A busy mask covers the window from the request
 * until its completion event. On success the window reports it, sets DialogResult true and closes.
 * On failure it shows the error and stays open so the user can try again. The slot and service
 * name come from the caller and do not change while the window is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for UpgradeDeploymentWindow.xaml
    /// </summary>
    public partial class UpgradeDeploymentWindow : Window
    {
        ServiceController.ServiceController serviceController;
        Entities.DeploymentProperty deploymentProperty;
        string ServiceName;
        Storyboard startbusy;
        Storyboard stopbusy;
        public UpgradeDeploymentWindow(Entities.DeploymentProperty _deploymentProperty, string _ServiceName)
        {
            InitializeComponent();
            ServiceName = _ServiceName;
            deploymentProperty = _deploymentProperty;
            TextBoxPkgUrl.Focus();
            // Example: a slot of "Staging" gives the title "Upgrade Staging Deployment".
            TextBlockTitleName.Text = "Upgrade " + deploymentProperty.DeploymentSlot + " Deployment";
            // This window has its own controller, so its completion handler receives only this
            // window's upgrade results.
            serviceController = new ServiceController.ServiceController();
            serviceController.UpgradeDeploymentComplete += new ServiceController.ServiceControllerEventHandler(serviceController_UpgradeDeploymentComplete);

            startbusy = (Storyboard)this.FindResource("StartBusy");
            stopbusy = (Storyboard)this.FindResource("StopBusy");
            
        }
        #region ASYNC CALLBACK
        void serviceController_UpgradeDeploymentComplete(object sender, ServiceController.ServiceControllerEventArgs e)
        {

            // Switches to the UI thread before touching controls. Invoke blocks the raising thread
            // until the delegate finishes.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate
            {
                HideMask();
                // Success is judged by IsOperationSuccessful, not by whether error is null. On
                // failure the entered values remain, so the user can correct them and deploy
                // again.
                if (e.IsOperationSuccessful == false)
                    MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                else
                {
                    MessageBox.Show("Deployment upgraded successfully ");
                    // Setting DialogResult true closes the window and makes the caller's
                    // ShowDialog return true.
                    this.DialogResult = true;
                    this.Close();
                }
            }));
        }

        #endregion

        #region CONTROL EVENT HANDLER

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Select a configuration file";
            // Lists .cscfg files first, with an all-files option for configuration files that have
            // other extensions.
            dlg.Filter = "Configuration files (*.cscfg)|*.cscfg|All files (*.*)|*.*";

            // Show open file dialog box
            if (dlg.ShowDialog().Value)
            {
                TextBoxConfigFileLocation.Text = dlg.FileName.ToString();
            }
        }
        private void BtnDeploy_Click(object sender, RoutedEventArgs e)
        {
            if (checkValidation())
            {
                ShowMask();
                // The slot comes from the deployment property passed to the constructor, and the
                // configuration argument is the local path typed or browsed. The mask is hidden
                // again in serviceController_UpgradeDeploymentComplete.
                serviceController.UpgradeDeploymentAsync(App.SubscriptionID, App.CertificatePath, ServiceName, deploymentProperty.DeploymentSlot, "Auto", TextBoxPkgUrl.Text, TextBoxConfigFileLocation.Text, TextBoxLabel.Text, string.Empty, null);
            }
        }
        /// <summary>
        /// Checks the package URL, the configuration path and the label in that order, stopping at
        /// the first empty one and focusing it. Whitespace-only text passes.
        /// </summary>
        bool checkValidation()
        {
            if (string.IsNullOrEmpty(TextBoxPkgUrl.Text))
            {
                MessageBox.Show("Application Package Url cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                TextBoxPkgUrl.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(TextBoxConfigFileLocation.Text))
            {
                MessageBox.Show("Configuration file Location cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                TextBoxConfigFileLocation.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(TextBoxLabel.Text))
            {
                MessageBox.Show("Label cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                TextBoxLabel.Focus();
                return false;
            }
            return true;
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a ShowDialog caller receives false.
            this.Close();
        }
        #endregion

        #region HIDE/SHOW MASK
        /// <summary>
        /// Stops the start animation, plays the stop animation and collapses the overlay once the
        /// upgrade completes.
        /// </summary>
        void HideMask()
        {
            startbusy.Stop();
            stopbusy.Begin();
            border2_Copy.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the overlay and starts the busy animation before the upgrade request is sent.
        /// </summary>
        void ShowMask()
        {
            border2_Copy.Visibility = Visibility.Visible;
            startbusy.Begin();
        }
        #endregion

        #region HYPERLINK HANDLER
        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string navigateUri = hl.NavigateUri.ToString();
            // Opens the hyperlink's address through the shell. Handled stops further routing of
            // the navigation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(navigateUri));
            e.Handled = true;
        }
        #endregion
    }
}
