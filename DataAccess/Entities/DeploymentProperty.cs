/*
 * Carries what is known of one deployment in one slot of a hosted service: its name, slot, private
 * id, label, status, configuration, URL, role instances and upgrade state. Every property is a
 * plain get and set over its field, with no checks. So each property starts null and holds
 * whatever the caller last set.
 */
using System.Collections.Generic;

namespace Entities
{
    public class DeploymentProperty
    {
        private string name;
        private string deploymentSlot;
        private string privateID;
        private string label;
        private string status;
        /// <summary>
        /// In the tests this comes back as base64, which they decode before comparing, while Label
        /// is compared as plain text.
        /// </summary>
        private string configuration;
        private string url;
        /// <summary>
        /// Null, not empty, until assigned; nothing here creates the list.
        /// </summary>
        private List<RoleInstance> roleInstanceList;
        private string upgradeType;
        private string currentUpgradeDomain;
        private string currentUpgradeDomainState;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string DeploymentSlot
        {
            get { return deploymentSlot; }
            set { deploymentSlot = value; }
        }

        public string PrivateID
        {
            get { return privateID; }
            set { privateID = value; }
        }

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public string Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public List<RoleInstance> RoleInstanceList
        {
            get { return roleInstanceList; }
            set { roleInstanceList = value; }
        }

        public string UpgradeType
        {
            get { return upgradeType; }
            set { upgradeType = value; }
        }

        public string CurrentUpgradeDomain
        {
            get { return currentUpgradeDomain; }
            set { currentUpgradeDomain = value; }
        }

        public string CurrentUpgradeDomainState
        {
            get { return currentUpgradeDomainState; }
            set { currentUpgradeDomainState = value; }
        }
    }
}
