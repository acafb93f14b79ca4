/*
 * Turns the current visitor's Pardot prospect into a Profile. GetCurrentProfile reads the tracking
 * cookie from the provider repository and looks the prospect up by email or by id, depending on
 * the cookie's format. It copies every returned pair into the profile's columns and picks out the
 * email and id along the way. GetCurrentProfileFromSource delegates to it. The repository, manager
 * and logger are created lazily on first use unless the internal constructor supplies them. The
 * other profile operations throw NotImplementedException.
 */
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Domain;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces;
using EPiServer.MarketingAutomationIntegration.Pardot.Framework;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Services
{
    [ServiceConfiguration(typeof(IProfileService))]
    public class ProfileService : IProfileService
    {
        private IProviderRepository _providerRepository;
        /// <summary>
        /// Built on first access. A value passed to the internal constructor is used instead, and a
        /// null one falls back to this default through the ?? check.
        /// </summary>
        private IProviderRepository ProviderRepository
        {
            get { return _providerRepository ?? (_providerRepository = new ProviderRepository()); }
        }

        private IPardotManager _pardotManager;
        private IPardotManager PardotManager
        {
            get { return _pardotManager ?? (_pardotManager = new PardotManager()); }
        }

        private ILog _log;
        private ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger(typeof(ProfileService))); }
        }
        
        /// <summary>
        /// Initialize a new instance of the ProfileService.
        /// </summary>
        public ProfileService()
        {
        }

        /// <summary>
        /// Lets tests or callers inject dependencies. Any argument left null is replaced by its
        /// lazy default when first read.
        /// </summary>
        internal ProfileService(ILog log, IProviderRepository providerRepository, IPardotManager pardotManager)
        {
            _log = log;
            _providerRepository = providerRepository;
            _pardotManager = pardotManager;
        }

        public bool AddProfileToList(int listId, long profileId)
        {
            throw new System.NotImplementedException();
        }

        public string CreateProfile(Profile newProfile)
        {
            throw new System.NotImplementedException();
        }

        public Profile GetCurrentProfile()
        {
            var trackingCookieValue = ProviderRepository.GetTrackingCookie(); // null if there is no tracking cookie
            if (trackingCookieValue == null) return null;
                        
            var emailOrIdLookup = IsValidEmail(trackingCookieValue) ? "email" : "id";
            var lookupCriteria = new Dictionary<string, object>{{ emailOrIdLookup, trackingCookieValue}};

            var currentProspect = PardotManager.GetProspect(lookupCriteria);
            // A null or empty prospect result produces no profile, the same as having no cookie.
            if(currentProspect != null && currentProspect.Any())
            {
                var prospectInformation = new Dictionary<string, object>();
                var email = string.Empty;
                var userId = 0L;
                foreach (var curProspect in currentProspect)
                {
                    // Every pair becomes a column. Because this uses Add, a key that appears twice
                    // in the prospect data would throw here.
                    prospectInformation.Add(curProspect.Key, curProspect.Value);
                    // Key matching ignores case, so "Email" or "EMAIL" also fill the profile's
                    // Email.
                    if(curProspect.Key.ToLower() == "email")
                    {
                        email = curProspect.Value;
                    }
                    if(curProspect.Key.ToLower() == "id")
                    {
                        // A non-numeric id leaves userId at 0, since TryParse writes 0 when it
                        // fails.
                        long.TryParse(curProspect.Value, out userId);
                    }
                }
                return new Profile { Id = userId, Email = email, Columns = prospectInformation };
            }
            return null;
        }

        /// <summary>
        /// The source id is ignored; every source resolves to the same cookie-based prospect.
        /// </summary>
        public Profile GetCurrentProfileFromSource(int sourceId)
        {
            return GetCurrentProfile();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public Profile GetProfile(int databaseId, long profileId)
        {
            throw new System.NotImplementedException();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool OptInProfile(int databaseId, long profileId)
        {
            throw new System.NotImplementedException();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool OptOutProfile(int databaseId, long profileId)
        {
            throw new System.NotImplementedException();
        }

         [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool RemoveProfile(int databaseId, long profileId)
        {
            throw new System.NotImplementedException();
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool UpdateProfile(int databaseId, long profileId, Dictionary<string, object> fieldsToUpdate, bool addMissingColumns)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The pattern is anchored at both ends with \A and \Z and ignores case. It needs an @ and
        /// a dotted domain, so a plain numeric id never matches.
        /// </summary>
        private bool IsValidEmail(string email){
            return Regex.IsMatch(email,
                    @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                    RegexOptions.IgnoreCase);
        }
    }
}
