using System;
using System.Web;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.Data;
using EPiServer.Data.Dynamic;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses
{
    [EPiServerDataStore(AutomaticallyCreateStore = true, AutomaticallyRemapStore = true)]
    public class PardotSettings : IProviderSettings, IDynamicData
    {
        public Identity Id { get; set; }

        /// <summary>
        /// Pardot Account User Name (email)
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Pardot Account Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Pardot API User Key
        /// </summary>
        public string UserKey { get; set; }

        /// <summary>
        /// The last time these settings were updated.
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }
}
