/*
 * Holds the name and management URL of one hosted service, as one entry of a service list.
 */
namespace Entities
{
    public class HostedService
    {
        private string serviceName;
        private string url;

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
    }
}
