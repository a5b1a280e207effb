/*
 * Holds one role instance of a deployment: the role it belongs to, its own name and its state, as
 * strings that start null.
 */
namespace Entities
{
    public class RoleInstance
    {
        private string roleName;
        private string instanceName;
        private string instanceState;

        public string RoleName
        {
            get { return roleName; }
            set { roleName = value; }
        }

        public string InstanceName
        {
            get { return instanceName; }
            set { instanceName = value; }
        }

        public string InstanceState
        {
            get { return instanceState; }
            set { instanceState = value; }
        }
    }
}
