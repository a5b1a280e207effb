/*
 * Carries the properties of one hosted service together with the deployments in its slots, each as
 * a DeploymentProperty. The properties only store and return their fields, so any of them is null
 * until set.
 */
using System.Collections.Generic;

namespace Entities
{
    public class HostedServiceProperty
    {
        private string serviceName;
        private string url;
        private string location;
        private string affinityGroup;
        private string label;
        private string description;
        /// <summary>
        /// Null, not empty, until assigned; nothing here creates the list, and the tests expect one
        /// entry for each slot that holds a deployment.
        /// </summary>
        private List<DeploymentProperty> deploymentPropertyList;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        public string AffinityGroup
        {
            get { return affinityGroup; }
            set { affinityGroup = value; }
        }

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public List<DeploymentProperty> DeploymentPropertyList
        {
            get { return deploymentPropertyList; }
            set { deploymentPropertyList = value; }
        }
    }
}
