/*
 * Displays one hosted service's properties: the constructor stores the entity and hooks Loaded,
 * and the Loaded handler copies its text fields into text boxes and binds its deployment list to a
 * grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using ServiceController;
using System.Security.Cryptography;
using System.Timers;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for HostServiceProperty1.xaml
    /// </summary>
    public partial class HostServiceProperty1 : UserControl
    {
        /// <summary>
        /// Set once in the constructor and read only by the Loaded handler.
        /// </summary>
        private Entities.HostedServiceProperty Serviceproperty;
        
        public HostServiceProperty1(Entities.HostedServiceProperty _ServiceProperty)
        {
            this.InitializeComponent();

            Serviceproperty = _ServiceProperty;

           // Filling happens on Loaded rather than here, so it reruns each time the control is
           // loaded into a visual tree.
           Loaded += new RoutedEventHandler(HostServiceProperty1_Loaded);
        }

        void HostServiceProperty1_Loaded(object sender, RoutedEventArgs e)
        {

            TextBoxServiceName.Text = Serviceproperty.ServiceName;
            TextBoxUrl.Text = Serviceproperty.Url;
            TextBoxDescription.Text = Serviceproperty.Description;
            TextBoxLabel.Text = Serviceproperty.Label;
            TextBoxLocation.Text = Serviceproperty.Location;
            TextBoxAffinityGroup.Text = Serviceproperty.AffinityGroup;
            
            // The grid uses the list itself as its source, not a copy.
            DataGridDeployment.ItemsSource = Serviceproperty.DeploymentPropertyList;

  


        }
    }
}
