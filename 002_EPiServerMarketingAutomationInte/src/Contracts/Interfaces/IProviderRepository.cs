using EPiServer.Data;
using EPiServer.MarketingAutomationIntegration.Core;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces
{
    /// <summary>
    /// Contracts requirement for Tracking Services Provider Repository.
    /// </summary>
    public interface IProviderRepository
    {
        /// <summary>
        /// Gets the tracking cookie.
        /// </summary>
        /// <returns>
        ///   [System.String]
        /// </returns>
        string GetTrackingCookie();

        /// <summary>
        /// Upserts the tracking cookie.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        /// <param name="value">The value.</param>
        void UpsertTrackingCookie(string cookie, object value);

        /// <summary>
        /// Gets the provider settings.
        /// </summary>
        /// <returns>
        ///   [IProviderSettings]
        /// </returns>
        IProviderSettings GetProviderSettings();

        /// <summary>
        /// Deletes the provider settings.
        /// </summary>
        /// <param name="Id">The identifier.</param>
        void DeleteProviderSettings(Identity Id);
    }
}
