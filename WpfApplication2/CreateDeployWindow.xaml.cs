/*
 * Collects a deployment name, package URL, configuration file path and label, then asks the
 * service controller to create a deployment. The service name and slot come in through the
 * constructor, and the credentials are read from App's statics. The deploy button first runs
 * checkValidation, then shows a busy overlay and calls CreateDeployAsync. CreateComplete is moved
 * onto the UI thread, hides the overlay, and then either shows the error or closes the window with
 * DialogResult true. A hyperlink handler opens its target outside the application.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.Windows.Threading;


namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for CreateDeployWindow.xaml
    /// </summary>
    public partial class CreateDeployWindow : Window
    {
        /// <summary>
        /// Target service and slot, fixed at construction and passed unchanged to
        /// CreateDeployAsync.
        /// </summary>
        private string ServiceName;
        private string DeploymentSlot;
        private ServiceController.ServiceController serviceController;
        Storyboard startbusy;
        Storyboard stopbusy; 
        public CreateDeployWindow(string _ServiceName, string _DeploymentSlot)
        {
            InitializeComponent();
            ServiceName = _ServiceName;
            DeploymentSlot = _DeploymentSlot;
            TextBoxDeployName.Focus();
            serviceController = new ServiceController.ServiceController();
            // Subscribed before the window is shown, so no completion can be missed.
            serviceController.CreateComplete += new ServiceController.ServiceControllerEventHandler(serviceController_CreateComplete);
            startbusy = (Storyboard)this.FindResource("StartBusy");
            stopbusy = (Storyboard)this.FindResource("StopBusy"); 
        }

        private void serviceController_CreateComplete(object sender, ServiceController.ServiceControllerEventArgs e)
        {
            // Moves to the UI thread before touching controls; Invoke blocks the raising thread
            // until done.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
           new Action(
           delegate()
           {
               // Hidden before either outcome, so the form can be corrected and resubmitted after
               // an error.
               HideMask();
               if (e.error != null)
               {

                   MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
               }
               else
               {
                   MessageBox.Show("Create deploy operation completed successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                   // Tells the ShowDialog caller that the deployment was created.
                   DialogResult = true;
                   this.Close();
               }
           }));
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlgBrowse = new OpenFileDialog();
            dlgBrowse.Title = "Select a configuration file";
            dlgBrowse.Filter = "Configuration files (*.cscfg)|*.cscfg|All files (*.*)|*.*";
            if (dlgBrowse.ShowDialog().Value)
            {
                // Only the path is stored; the file is not read here, and the path text goes
                // unchanged to CreateDeployAsync.
                TextBoxConfigFileLocation.Text = dlgBrowse.FileName.ToString();
            }
        }

        private void BtnDeploy_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails, no overlay is shown and no call starts.
            if (checkValidation())
            {
                ShowMask();
                // Asynchronous; the result comes back through CreateComplete.
                serviceController.CreateDeployAsync(App.SubscriptionID,
                                               App.CertificatePath,
                                               ServiceName,
                                               DeploymentSlot,
                                               TextBoxDeployName.Text,
                                               TextBoxPkgUrl.Text,
                                               TextBoxConfigFileLocation.Text,
                                               TextBoxLabel.Text,
                                               null);
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first empty one, showing its message
        /// and focusing it. For example, with the name filled and both URL and label empty, only
        /// the URL message appears. IsNullOrEmpty lets whitespace-only text pass.
        /// </summary>
        private bool checkValidation()
        {
            if (string.IsNullOrEmpty(TextBoxDeployName.Text))
            {
                MessageBox.Show("Deploy name cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                TextBoxDeployName.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(TextBoxPkgUrl.Text))
            {
                MessageBox.Show("Application Package Url cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                TextBoxPkgUrl.Focus(); 
                return false;
            }
            if (string.IsNullOrEmpty(TextBoxConfigFileLocation.Text))
            {
                MessageBox.Show("Configuration file Location cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                TextBoxConfigFileLocation.Focus(); 
                return false;
            }
            if (string.IsNullOrEmpty(TextBoxLabel.Text))
            {
                MessageBox.Show("Label cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                TextBoxLabel.Focus(); 
                return false;
            }
            return true; 
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Reverses ShowMask: stops the start animation, plays the stop animation and hides the
        /// overlay.
        /// </summary>
        private void HideMask()
        {
            startbusy.Stop();
            stopbusy.Begin();
            border2_Copy.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Overlay first, then the animation; cleared in the completion handler.
        /// </summary>
        private void ShowMask()
        {
            border2_Copy.Visibility = Visibility.Visible;
            startbusy.Begin();
        }

        /// <summary>
        /// Hands hl's NavigateUri to the operating shell through Process.Start. Marking the event
        /// handled stops it from routing further.
        /// </summary>
        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string navigateUri = hl.NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(navigateUri));
            e.Handled = true;
        }


    }
}
