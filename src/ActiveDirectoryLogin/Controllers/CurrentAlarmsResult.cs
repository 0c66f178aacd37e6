/*
 * Holds one system's outcome from an alarm fetch or an alarm sync, which the alarm actions copy
 * field by field into the JSON entries they return.
 */
namespace ActiveDirectoryLogin.Controllers
{
    public class CurrentAlarmsResult
    {
        private string asdu;

        private string errorMessage;

        private int errorStatus;

        private int systemId;

        private string systemName;

        /// <summary>
        /// Stays null when no request was sent, as in syncs and for unknown systems; a successful
        /// fetch sets an empty string rather than null when the reply is empty.
        /// </summary>
        public string ASDU
        {
            get
            {
                return this.asdu;
            }

            set
            {
                this.asdu = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                this.errorMessage = value;
            }
        }

        /// <summary>
        /// Uses the controller's codes: 200 for success, 513 when the Webview service threw.
        /// </summary>
        public int ErrorStatus
        {
            get
            {
                return this.errorStatus;
            }

            set
            {
                this.errorStatus = value;
            }
        }

        public int SystemId
        {
            get
            {
                return this.systemId;
            }

            set
            {
                this.systemId = value;
            }
        }

        public string SystemName
        {
            get
            {
                return this.systemName;
            }

            set
            {
                this.systemName = value;
            }
        }
    }
}
