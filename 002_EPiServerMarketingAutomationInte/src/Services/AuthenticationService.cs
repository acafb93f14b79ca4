/*
 * Provides the authentication service for Pardot, which offers no OAuth token: every call to
 * GetOAuthToken throws NotSupportedException whatever ignoreCache is, so callers cannot obtain a
 * token here.
 */
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using System;
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Services
{
    [ExcludeFromCodeCoverage] // Excluding from test coverage as we get data from DDS.
    [ServiceConfiguration(typeof(IAuthenticationService))]
    public class AuthenticationService : IAuthenticationService
    {
        public string GetOAuthToken(bool ignoreCache)
        {
            throw new NotSupportedException();
        }
    }
}
