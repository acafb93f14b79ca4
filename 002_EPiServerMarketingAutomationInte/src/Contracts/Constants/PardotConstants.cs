/*
 * Holds the fixed Pardot names for the prospect database and the tracking cookie.
 */
namespace EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Constants
{
    public static class PardotConstants
    {
        public const string DatabaseName = "Prospect";
        public const string CookieName = "_pardotmai_trk";
    }
}
