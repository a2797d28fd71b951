using Prism.Events;

namespace TRM.Events
{
    /// <summary>
    /// Network reset request, which by default asks for the connection to be reset.
    /// </summary>
    public class ResetNetworkRequestEventData
    {
        /// <summary>
        /// Gets or sets a value indicating whether reset the connection
        /// </summary>
        public bool ResetConnection { get; set; } = true;
    }

    public class ResetNetworkRequestEvent : PubSubEvent<ResetNetworkRequestEventData> { }
}
