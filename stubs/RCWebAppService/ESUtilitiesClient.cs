// Stand-in for the client of the web application's service (WCF contract IESUtilities, endpoint
// "NetNamedPipeBinding_IESUtilities"), whose proxy class is not part of the program. The service
// does its work in the web application's own process here: this class does it itself, with only
// the members the program calls.

namespace Torrinor.WebView.Core.Legacy.RCWebAppService
{
    /// <summary>
    /// The client of the web application's service.
    /// </summary>
    public class ESUtilitiesClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ESUtilitiesClient"/> class.
        /// </summary>
        /// <param name="endpointConfigurationName">
        /// The name of the endpoint in the configuration.
        /// </param>
        public ESUtilitiesClient(string endpointConfigurationName)
        {
            this.EndpointConfigurationName = endpointConfigurationName;
        }

        /// <summary>
        /// Gets the name of the endpoint in the configuration.
        /// </summary>
        public string EndpointConfigurationName { get; }

        /// <summary>
        /// Whether the service answers: it runs in this process, so it does.
        /// </summary>
        public bool PingService()
        {
            return true;
        }
    }
}
