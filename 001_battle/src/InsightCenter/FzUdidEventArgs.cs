using System;

namespace InsightCenter
{
    /// <summary>
    /// EventArgs class for UDID event related arguments
    /// </summary>
    public class FzUdidEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InsightCenter.FzUdidEventArgs"/> class.
        /// </summary>
        public FzUdidEventArgs(string udid, string domain)
        {
            // Both values are stored exactly as given, including null, and handlers cannot change
            // them because the setters are private.
            Udid = udid;
            Domain = domain;
        }

        /// <summary>
        /// Gets the udid.
        /// </summary>
        /// <value>The udid.</value>
        public string Udid { get; private set; }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain { get; private set; }
    }
}
