/*
 * Process-wide static state: a hosted service list, plus the subscription ID and certificate path
 * that windows pass to service calls.
 */
using System.Collections.Generic;
using System.Windows;
using Entities;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        public static List<HostedService> HostedServiceList = new List<HostedService>();
        public static string SubscriptionID;
        public static string CertificatePath;
    }
}
