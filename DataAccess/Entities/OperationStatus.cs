/*
 * Holds the state of one asynchronous request as looked up by its request id. All values are kept
 * as strings, so an HTTP code of 200 reads as "200".
 */
namespace Entities
{
    public class OperationStatus
    {
        private string id;
        private string status;
        private string httpCode;
        private string code;
        private string message;

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public string HTTPCode
        {
            get { return httpCode; }
            set { httpCode = value; }
        }

        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
