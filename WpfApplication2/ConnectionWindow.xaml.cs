/*
 * Collects a subscription ID and a certificate file path in a modal dialog, checks that neither is
 * empty, stores both in App statics and starts the hosted-service list request on the controller
 * passed in by the owner. The dialog does not wait for that request. It closes with DialogResult
 * true right after starting it, and whoever subscribed to the controller's completion event
 * receives the result. Cancel closes with DialogResult false, so the owner can tell whether a
 * request is pending.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for ConnectionWindow.xaml
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        /// <summary>
        /// Comes from the caller, so the completion of the request started here is raised on an
        /// object the caller already listens to.
        /// </summary>
        ServiceController.ServiceController serviceController;
        public ConnectionWindow(ServiceController.ServiceController _serviceController)
        {
            InitializeComponent();
            serviceController = _serviceController;
            this.Loaded += new RoutedEventHandler(ConnectionWindow_Loaded);
        }

        void ConnectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the window has loaded, so the subscription ID box has focus when the
            // dialog first appears.
            this.TextBoxSubscriptionID.Focus();
        }
        
        #region CONTROL EVENT HANDLER

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            dlg.Title = "Select a certification file";
            // Each filter is a label and pattern pair separated by a bar, so the user can switch
            // between .cer files and all files.
            dlg.Filter = "Certificate files (*.cer)|*.cer|All files (*.*)|*.*";

            // Show open file dialog box
            if (dlg.ShowDialog().Value)
            {
                // ShowDialog returns a nullable bool that is true only when a file was picked, so
                // cancelling leaves the current path as it was.
                TextBoxCertificatePath.Text = dlg.FileName.ToString();
            }
        }
        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValidation())
            {
                // Stored before the request starts, so later requests from the owner window reuse
                // these values without asking again.
                App.SubscriptionID = TextBoxSubscriptionID.Text;
                App.CertificatePath = TextBoxCertificatePath.Text;
                serviceController.GetListHostServicesAsync(TextBoxSubscriptionID.Text, TextBoxCertificatePath.Text, null);
                // DialogResult true is what makes the owner's ShowDialog return true, which the
                // owner uses to show its busy mask.
                this.DialogResult = true;
                this.Close();

            }
        }
        /// <summary>
        /// Checks the fields in order, stops at the first empty one and focuses it. Whitespace-only
        /// text passes, because only null or empty text is rejected.
        /// </summary>
        bool CheckValidation()
        {
            if (string.IsNullOrEmpty(this.TextBoxSubscriptionID.Text))
            {
                MessageBox.Show("Subscription ID cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                this.TextBoxSubscriptionID.Focus();
                return false;
            }
            else if (string.IsNullOrEmpty(this.TextBoxCertificatePath.Text))
            {
                MessageBox.Show("Certificate location cannot be empty.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                this.TextBoxCertificatePath.Focus();
                return false;
            }
            return true;
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion

        #region HANDLE HYPERLINK
        private void HandleRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string navigateUri = hl.NavigateUri.ToString();
            // Hands the link's address to the shell's default handler. Handled stops the
            // navigation from being routed further.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(navigateUri));
            e.Handled = true;
        }
        #endregion
    }
}
