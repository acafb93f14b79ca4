/*
 * Connects the marketing automation framework to Pardot: it registers the Pardot services in the
 * container, reports whether credentials are configured, turns posted XForm values into prospect
 * fields and saves them. Calls to Pardot go through a lazily created PardotManager, and cookie and
 * settings storage go through a ProviderRepository. A saved prospect's id is written to a tracking
 * cookie and read back on later saves, so the same id is passed again. Settings are checked with a
 * live login before their credentials are encrypted and stored.
 */
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Constants;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces;
using EPiServer.MarketingAutomationIntegration.Pardot.Framework;
using EPiServer.MarketingAutomationIntegration.Pardot.Services;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using EPiServer.XForms.Util;
using log4net;
using System;
using System.Linq;
using System.Web;
using System.Xml;
using EPiServer.MarketingAutomationIntegration.Helpers;
using EPiServer.MarketingAutomationIntegration.Core;
using StructureMap;
using StructureMap.TypeRules;
using System.Collections.Generic;
using EPiServer.Framework.Localization;

namespace EPiServer.MarketingAutomationIntegration
{
    /// <summary>
    /// Registered as a singleton, so the manager, logger and repository created lazily below are
    /// shared by every caller once built.
    /// </summary>
    [ServiceConfiguration(typeof(IProvider), Lifecycle = ServiceInstanceScope.Singleton)]
    public class PardotProvider : ProviderBase
    {
        private const string ProviderName = "Pardot";
        private IPardotManager _pardotManager;

        #region Helper properties

        private IPardotManager PardotManager
        {
            get { return _pardotManager ?? (_pardotManager = new PardotManager()); }
        }

        private ILog _log;

        private ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger(typeof(PardotProvider))); }
        }

        private IProviderRepository _providerRepository;

        private IProviderRepository ProviderRepository
        {
            get { return _providerRepository ?? (_providerRepository = new ProviderRepository()); }
        }

        #endregion

        public PardotProvider() { }

        /// <summary>
        /// Lets tests supply the logger, repository and manager; a null argument falls back to the
        /// lazy default in the matching helper property.
        /// </summary>
        internal PardotProvider(ILog logMock, IProviderRepository providerRepositoryMock,
            IPardotManager pardotManagerMock)
        {
            _log = logMock;
            _providerRepository = providerRepositoryMock;
            _pardotManager = pardotManagerMock;
        }

        #region IMAProvider Implementation

        public override string GetDashboardUrl()
        {
            // Find the URL to the Pardot dashboard - if we're logged in to Pardot, we can send the user there
            PardotSettings settings = Settings as PardotSettings;
            // Only the user name is checked here, unlike IsReady, so a stored user name alone is
            // enough to link to the Pardot login page.
            if (settings != null && !string.IsNullOrEmpty(settings.UserName))
            {
                return "https://pi.pardot.com/user/login";
            }

            // Set up the direct url to the settings
            var requestUri = new Uri(HttpContext.Current.Request.Url.ToString());
            var authority = requestUri.Scheme + "://" + requestUri.Host + ":" + requestUri.Port;
            var url = ModuleHelper.GetConnectorSettingsUrlString();
            return string.Format("{0}{1}", authority, url);
        }

        /// <summary>
        /// Maps each service interface to its Pardot implementation in the StructureMap container;
        /// PardotProviderService then receives the five services through its constructor.
        /// </summary>
        public override void Init(ServiceConfigurationContext serviceConfigurationContext)
        {
            Log.InfoFormat("Init Pardot provider with its Context and Services");

            // Registration of managers.
            serviceConfigurationContext.StructureMap()
                .Configure(sp =>
                {
                    // Services
                    sp.For<IListService>().Use<ListService>();
                    sp.For<IProfileService>().Use<ProfileService>();
                    sp.For<IProgramService>().Use<ProgramService>();
                    sp.For<IScoringService>().Use<ScoringService>();
                    sp.For<IAuthenticationService>().Use<AuthenticationService>();

                    // To provide services and repository.
                    sp.For<IProviderServices>().Use<PardotProviderService>();
                    sp.For<IProviderRepository>().Use<ProviderRepository>();
                });


            // Reading Settings creates the lazy PardotManager, which loads and decrypts the stored
            // settings; the returned value is not used.
            var settings = Settings;
        }

        /// <summary>
        /// Ready only when stored settings exist and the user name, password and user key are all
        /// non-blank.
        /// </summary>
        public override bool IsReady()
        {
            PardotSettings settings = Settings as PardotSettings;
            return settings != null && !string.IsNullOrWhiteSpace(settings.UserName) &&
                   !string.IsNullOrWhiteSpace(settings.Password) && !string.IsNullOrWhiteSpace(settings.UserKey);
        }

        public override string Name
        {
            get { return LocalizationService.Current.GetString("/EPiServer/pardot/providername"); }
        }

        /// <summary>
        /// This method handles extracting post back information from an XForm and submitting it to the provider.
        /// </summary>
        public override void ProcessXFormData(object sender, XFormDataEventArgs e)
        {
            // Save a copy of the form data
            XFormData data = e.FormData;

            // Check if the form post is for Pardot
            var automationData = GetAutomationData(data);
            // The automation data must contain a '/' after its first character: "a/b" passes,
            // while "/b", "ab", empty or null mean the post is ignored.
            if (string.IsNullOrEmpty(automationData) || !(automationData.IndexOf('/') > 0))
            {
                // Do nothing
                Log.Debug("Current XForm post does not belong to Pardot, do nothing");
                return;
            }


            var email = string.Empty;
            // Loop through the Instance node fields that contain the form values
            var formFields = new Dictionary<string, string>();
            // Form values are the child elements of the first instance node found anywhere in the
            // XML; without one, nothing is sent.
            XmlNode instance = data.Data.SelectSingleNode("//instance");
            if (instance != null)
            {

                foreach (XmlNode field in instance.ChildNodes)
                {
                    // Element names are mapped back to field names: a double underscore becomes
                    // one underscore and a single underscore becomes a space, so "a__b_c" becomes
                    // "a~b_c", then "a~b c", then "a_b c".
                    var fieldName = field.Name.Replace("__", "~").Replace("_", " ").Replace("~", "_");
                    // Add throws if two elements map to the same field name.
                    formFields.Add(fieldName, field.InnerText);
                }


                // Check if email  contains a valid value or not
                var emailKeyvaluepair = formFields.FirstOrDefault(kv => kv.Key.Equals("email", StringComparison.InvariantCultureIgnoreCase));
                // The email field is matched ignoring case; when there is none, the pair is the
                // default and the fields are sent unchanged.
                if (!emailKeyvaluepair.Equals(default(KeyValuePair<string, string>)))
                {
                    if (string.IsNullOrEmpty(emailKeyvaluepair.Value))
                    {
                        // An empty email is dropped rather than sent as a blank value.
                        formFields.Remove(emailKeyvaluepair.Key);
                    }
                    else if (!emailKeyvaluepair.Value.IsValidEmail())
                    {
                        // An email that fails IsValidEmail stops the whole submission, so nothing
                        // is pushed.
                        throw new ArgumentException("Could not submit form, email provided is invalid.", "email");
                    }
                    else
                    {
                        email = emailKeyvaluepair.Value;
                    }
                }
                PushDataToConnector(formFields, email);

            }
        }

        public virtual string GetAutomationData(XFormData formData)
        {
            return GetMarketingAutomationDataFromXForm(formData);
        }


        /// <summary>
        /// Saves the fields as a prospect, passing the id from the tracking cookie (0 when absent),
        /// then stores the returned id in the cookie so later posts from the same browser reuse it.
        /// </summary>
        public virtual void PushDataToConnector(Dictionary<string, string> profileAttributes, string cookieValue = null)
        {
            string prospectId = PardotManager.SaveProspect(profileAttributes, GetProspectIdFromCookie());
            if (!string.IsNullOrWhiteSpace(prospectId))
            {
                ProviderRepository.UpsertTrackingCookie(PardotConstants.CookieName, prospectId);
            }
        }

        /// <summary>
        /// Each read goes through PardotManager.GetPardotSettings, which loads from the store and
        /// decrypts, so callers get plain credentials.
        /// </summary>
        public override IProviderSettings Settings
        {
            get { return PardotManager.GetPardotSettings(); }
        }

        /// <summary>
        /// Order matters: the credentials are checked by a live login while still plain, then
        /// encrypted in place on the passed object, which holds encrypted values after the call.
        /// </summary>
        public override IProviderSettings SaveSettings(IProviderSettings settings)
        {
            Log.InfoFormat("Pardot settings have been submitted.");

            PardotSettings pardotSettings = settings as PardotSettings;

            if (pardotSettings == null)
            {
                throw new NullReferenceException(string.Format("Settings cannot be null for {0} Provider", Name));
            }

            // Throws if a field is missing or the login fails, so settings that fail are never
            // stored.
            ValidateProviderSettings(pardotSettings);

            // Update the timestamp - we've saved now.
            pardotSettings.LastUpdated = DateTime.Now;

            // Encrypt the credentials before saving.
            pardotSettings.UserName = SecurityHelper.Protect(Name, pardotSettings.UserName);
            pardotSettings.Password = SecurityHelper.Protect(Name, pardotSettings.Password);
            pardotSettings.UserKey = SecurityHelper.Protect(Name, pardotSettings.UserKey);

            Log.InfoFormat("Pardot settings have been passed to base Save settings.");

            // Save the settings with encrypted creds to the provider repository.
            return base.SaveSettings(pardotSettings);
        }

        #endregion

        #region Custom provider build methods

        public virtual void ValidateProviderSettings(IProviderSettings settings)
        {
            PardotManager.ValidateCredentials(settings as PardotSettings);
        }

        #endregion


        public override string GetWebTrackingCode()
        {
            return string.Empty;
        }

        /// <summary>
        /// Only the attributes and the cookie's prospect id are used; objectType, listId and
        /// formName do not affect the save, and the cookie is not updated here.
        /// </summary>
        public override object SaveObject(Dictionary<string, string> profileAttributes, string objectType, int listId = 0, string formName = "")
        {
            return PardotManager.SaveProspect(profileAttributes, GetProspectIdFromCookie());
        }

        public override void UpsertTrackingCookie(string cookieValue, string objectType = "")
        {
            ProviderRepository.UpsertTrackingCookie(PardotConstants.CookieName, cookieValue);
        }

        private long GetProspectIdFromCookie()
        {
            long prospectId = 0L;
            string cookieValue = ProviderRepository.GetTrackingCookie();
            if (!string.IsNullOrWhiteSpace(cookieValue))
            {
                // TryParse leaves 0 on failure, so a cookie of "12345" gives 12345, while "abc" or
                // a missing cookie gives 0.
                long.TryParse(cookieValue, out prospectId);
            }
            return prospectId;
        }
    }
}
