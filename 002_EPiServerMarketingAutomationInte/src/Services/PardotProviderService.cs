/*
 * Bundles the five Pardot services for the framework. The container fills each one through the
 * constructor, using the mappings set up in PardotProvider.Init, and the private setters keep them
 * fixed after construction.
 */
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using System.Diagnostics.CodeAnalysis;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Services
{
    [ExcludeFromCodeCoverage] // Excluding from test coverage as we get data from DDS.
    [ServiceConfiguration(typeof(IProviderServices))]
    public class PardotProviderService : IProviderServices
    {
        public IAuthenticationService AuthenticationService { get; private set; }


        public IListService ListService { get; private set; }


        public IProfileService ProfileService { get; private set; }


        public IProgramService ProgramService { get; private set; }


        public IScoringService ScoringService { get; private set; }


        /// <summary>
        /// All five arguments are stored as given, without null checks.
        /// </summary>
        public PardotProviderService(
            IListService listService,
            IProfileService profileService,
            IProgramService programService,
            IScoringService scoringService,
            IAuthenticationService authenticationService)
        {
            ListService = listService;
            ProfileService = profileService;
            ProgramService = programService;
            ScoringService = scoringService;
            AuthenticationService = authenticationService;
        }
    }
}
