/*
 * Lets the user edit a deployment's configuration text and submit it asynchronously. The
 * constructor decodes the deployment's base64 Configuration into the editor and keeps a copy in
 * originalText. The browse and load handlers replace the editor text with a file's contents. Save
 * compares the editor against originalText and, only if it differs, shows a busy overlay and calls
 * ChangeConfigurationFileAsync. The completion event is moved onto the UI thread, hides the
 * overlay, and then either shows the error or closes the window with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using Microsoft.Win32;
using Entities;
using System.Configuration;
using System.Xml.Serialization;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for ConfigureWindow.xaml
    /// </summary>
    public partial class ConfigureWindow : Window
    {
        /// <summary>
        /// Supplies the starting base64 Configuration and the DeploymentSlot passed to the update
        /// call.
        /// </summary>
        private DeploymentProperty DeployProperty;
        private ServiceController.ServiceController serviceController;
        private string ServiceName;
        /// <summary>
        /// Editor text at open time; Save compares against it with an exact ordinal Equals, so
        /// adding a single trailing space counts as a change and triggers an upload.
        /// </summary>
        private string originalText;

        /// <summary>
        /// Busy animations, found by resource key in the constructor and played by ShowMask and
        /// HideMask.
        /// </summary>
        Storyboard startbusy;
        Storyboard stopbusy; 


        public ConfigureWindow(DeploymentProperty _DeployProperty, string _ServiceName)
        {
            InitializeComponent();
            DeployProperty = _DeployProperty;
            ServiceName = _ServiceName;
            serviceController = new ServiceController.ServiceController();
            // Hooked in the constructor, so the handler is in place before any Save can start the
            // async call.
            serviceController.ChangeConfigFileComplete += new ServiceController.ServiceControllerEventHandler(serviceController_ChangeConfigFileComplete);
            TextBoxConfigFile.Text = HelperClass.ConvertBase64toString(DeployProperty.Configuration);
            // Taken after the assignment, so an untouched editor compares equal in Save.
            originalText = TextBoxConfigFile.Text;
            startbusy = (Storyboard)this.FindResource("StartBusy");
            stopbusy = (Storyboard)this.FindResource("StopBusy");
        }

        private void serviceController_ChangeConfigFileComplete(object sender, ServiceController.ServiceControllerEventArgs e)
        {
            // Runs the body on the window's UI thread, because it touches controls and shows
            // message boxes; Invoke waits until the body finishes.
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
           new Action(
           delegate()
           {
               // Hidden before either outcome, so the window stays usable after an error.
               HideMask();
               if (e.error != null)
               {

                   MessageBox.Show(e.error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
               }
               else
               {
                   MessageBox.Show("Configuration file updated successfully.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                   // Reports success to the code that opened this window with ShowDialog.
                   DialogResult = true;
                   this.Close();
               }
           }));

        }

        /// <summary>
        /// Re-reads the path in TextBoxFileLocation and replaces any edits in the editor; read
        /// failures such as a missing file only show a message and leave the text as it was.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            try
            {
                StreamReader sr = new StreamReader(TextBoxFileLocation.Text);
                string settingsfile = sr.ReadToEnd();
                sr.Close();
                TextBoxConfigFile.Text = settingsfile;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlgBrowse = new OpenFileDialog();
            dlgBrowse.Title = "Select a configuration file";
            dlgBrowse.Filter = "Configuration files (*.cscfg)|*.cscfg|All files (*.*)|*.*";
            // ShowDialog returns a nullable bool, and Value is true only when the user confirms a
            // file.
            if (dlgBrowse.ShowDialog().Value)
            {
                // Kept in the text box so the other load handlers can re-read the same path later.
                TextBoxFileLocation.Text = dlgBrowse.FileName.ToString();

                try
                {
                    StreamReader sr = new StreamReader(TextBoxFileLocation.Text);
                    string settingsfile = sr.ReadToEnd();
                    sr.Close();
                    TextBoxConfigFile.Text = settingsfile;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Only reloads the editor from the file; nothing is sent to the server until Save.
        /// </summary>
        private void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StreamReader sr = new StreamReader(TextBoxFileLocation.Text);
                string settingsfile = sr.ReadToEnd();
                sr.Close();
                TextBoxConfigFile.Text = settingsfile;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {

            // With no changes, the server is never called and the window just closes.
            if (!originalText.Equals(TextBoxConfigFile.Text))
            {
                ShowMask();
                // Returns at once; success or failure arrives through ChangeConfigFileComplete.
                serviceController.ChangeConfigurationFileAsync(App.SubscriptionID,
                                                               App.CertificatePath,
                                                               ServiceName,
                                                               DeployProperty.DeploymentSlot,
                                                               TextBoxConfigFile.Text,
                                                               null);
            }
            else
            {
                MessageBox.Show("No changes detected. There is nothing to save.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();
            }
        }


        /// <summary>
        /// Stops the start animation, plays the stop animation and hides the overlay border.
        /// </summary>
        private void HideMask()
        {
            startbusy.Stop();
            stopbusy.Begin();
            border2_Copy.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the overlay before starting the animation; the completion handler undoes this
        /// through HideMask.
        /// </summary>
        private void ShowMask()
        {
            border2_Copy.Visibility = Visibility.Visible;
            startbusy.Begin();
        }


    }
}
