/*
 * Stores Pardot settings in the Dynamic Data Store and reads or writes the Pardot tracking cookie
 * through Utilities. The cookie overloads that take an id or a type all read the same single
 * cookie.
 */
using EPiServer.Data.Dynamic;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Constants;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces;
using EPiServer.ServiceLocation;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Framework
{
    [ExcludeFromCodeCoverage] // Excluding from test coverage as we get data from DDS.
    [ServiceConfiguration(typeof(IProviderRepository))]
    public class ProviderRepository : IProviderRepository
    {
        public string GetTrackingCookie()
        {
            return Utilities.GetTrackingCookie(PardotConstants.CookieName);
        }

        public string GetTrackingCookie(int objectId)
        {
            // objectId is ignored because there is only one Pardot cookie.
            return GetTrackingCookie();
        }

        public string GetTrackingCookie(string objectType)
        {
            return GetTrackingCookie();
        }

        public void UpsertTrackingCookie(string cookie, object value)
        {
            Utilities.UpsertTrackingCookie(cookie, value);
        }

        public IProviderSettings GetProviderSettings()
        {
            var store = DynamicDataStoreFactory.Instance.GetStore(typeof(PardotSettings));

            // Returns the first stored settings with a non-null user key, or null when there is
            // none; other records are skipped.
            var setting = store.LoadAll<PardotSettings>().FirstOrDefault(x => x.UserKey != null);

            return setting;
        }

        public void DeleteProviderSettings(EPiServer.Data.Identity Id)
        {
            var store = DynamicDataStoreFactory.Instance.GetStore(typeof(PardotSettings));
            // Removes one settings record by its Dynamic Data Store identity.
            store.Delete(Id);
        }
    }
}
