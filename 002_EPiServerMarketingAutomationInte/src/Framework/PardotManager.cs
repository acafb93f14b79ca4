/*
 * Wraps the Pardot service client: it loads and decrypts the stored Pardot settings, checks
 * credentials by logging in, saves and reads prospects, and answers list queries with fixed
 * entries for the single prospect database. The client is created from stored credentials in the
 * constructor. If it is missing or has no user name, it is rebuilt from settings on each access
 * through the PardotService property. Settings come from the ProviderRepository, where credentials
 * may be encrypted, and are decrypted in place before being returned.
 */
using log4net;
using EPiServer.Framework.Localization;
using EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses;
using EPiServer.MarketingAutomation.Connectors.Interfaces;
using EPiServer.MarketingAutomation.Connectors.Pardot;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Domain;
using EPiServer.MarketingAutomationIntegration.Helpers;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Constants;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Framework
{
    public class PardotManager : IPardotManager
    {
        /// <summary>
        /// Set by the constructors or by ValidateService; it may stay null until credentials are
        /// stored.
        /// </summary>
        private IPardotService _pardotService;
        private IProviderRepository _providerRepository;
        private ILog _log;        

        /// <summary>
        /// Every access first tries to rebuild the client from stored settings; if that still
        /// leaves none, a client is made with the parameterless constructor.
        /// </summary>
        private IPardotService PardotService
        {
            get
            {
                ValidateService();

                return _pardotService ?? (_pardotService = new PardotService());
            }
        }

        private IProviderRepository ProviderRepository
        {
            get { return _providerRepository ?? (_providerRepository = new ProviderRepository()); }
        }

        private ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger(typeof(PardotManager))); }
        }

        private string ProviderName
        {
            get { return LocalizationService.Current.GetString("/EPiServer/pardot/providername"); }
        }

        /// <summary>
        /// A client is built only when all three credentials are non-empty. Errors while creating
        /// it are logged and leave the field null, so construction still finishes, but errors from
        /// reading the settings are rethrown.
        /// </summary>
        public PardotManager()
        {
            var settings = GetPardotSettings();

            if (settings != null && !string.IsNullOrEmpty(settings.UserName) &&
                    !string.IsNullOrEmpty(settings.Password) && !string.IsNullOrEmpty(settings.UserKey))
            {
                try
                {
                    _pardotService = new PardotService(settings.UserName, settings.Password, settings.UserKey);
                }
                catch (Exception ex)
                {
                    Log.Error("PardotManager constructor: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// For tests: injects the logger, repository and client and skips the settings lookup.
        /// </summary>
        internal PardotManager(ILog logMock, IProviderRepository providerRepositoryMock, IPardotService pardotServiceMock)
        {
            _log = logMock;
            _providerRepository = providerRepositoryMock;
            _pardotService = pardotServiceMock;
        }

        public PardotSettings GetPardotSettings()
        {
            PardotSettings settings = null;
            try
            {
                Log.Info(" PardotSettings started.");

                // Get the settings, and decrypt the credentials.
                settings = ProviderRepository.GetProviderSettings() as PardotSettings;
                if (settings != null)
                {
                    // Each credential is decrypted only when IsEncrypted reports it as encrypted,
                    // so plain values pass through unchanged; the loaded object is changed in
                    // place.
                    if (SecurityHelper.IsEncrypted(settings.UserName))
                    {
                        settings.UserName = SecurityHelper.Unprotect(ProviderName, settings.UserName);
                    }
                    if (SecurityHelper.IsEncrypted(settings.Password))
                    {
                        settings.Password = SecurityHelper.Unprotect(ProviderName, settings.Password);
                    }
                    if (SecurityHelper.IsEncrypted(settings.UserKey))
                    {
                        settings.UserKey = SecurityHelper.Unprotect(ProviderName, settings.UserKey);
                    }
                    
                }

                return settings;
            }
            catch (Exception ex)
            {
                var logMessage = string.Format("PardotSettings Error - {0}", ex.Message);
                Log.Error(logMessage);
                // Logged, then rethrown with its original stack, so callers such as the
                // constructor see the failure.
                throw;
            }
            finally
            {
                Log.Info(" PardotSettings Ended.");
            }
        }

        /// <summary>
        /// Returns one fixed list, Id 1 named Prospect, without calling Pardot.
        /// </summary>
        public IEnumerable<IDataList> GetContactLists()
        {
            var forcedReturnValue = new List<IDataList>()
            {
                new PardotDataList()
                {
                    Id = 1,
                    Name = "Prospect"
                }
            };
            return forcedReturnValue;
        }

        public IEnumerable<IDataList> GetDatabaseLists()

        {
            // Pardot is ALL contacts, there is only one
            var forcedReturnValue = new List<PardotDataList>()
            {
                new PardotDataList()
                {
                    // Id 0 marks the single database, which is flagged as usable in visitor groups
                    // and dynamic content.
                    Id = 0,
                    Name = PardotConstants.DatabaseName,
                    ParentName = "Pardot.Prospect",
                    FeatureSupport = new FeatureSupport()
                    {
                        IsSupportedInVisitorGroups = true,
                        IsSupportedInDynamicContent = true
                    }
                }
            };
            return forcedReturnValue;
        }

        /// <summary>
        /// listId is not used; every list returns the prospect field definition.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetListColumnRecords(int listId)
        {
            return PardotService.GetProspectDefinition();
        }

        public IEnumerable<string> GetListColumns(int listId)
        {
            var returnValue = PardotService.GetProspectDefinition();
            var returnList = new List<string>();
            // Only the field names, the keys of the definition, are returned; a null or empty
            // definition gives an empty list.
            if (returnValue != null && returnValue.Any())
            {
                returnValue.ToList().ForEach(field => returnList.Add(field.Key));
            }
            return returnList;
        }

        /// <summary>
        /// prospectId 0 is what callers pass when no tracking cookie id is known.
        /// </summary>
        public string SaveProspect(Dictionary<string, string> prospectProperties, long prospectId = 0L)
        {
            return PardotService.SaveProspect(prospectProperties, prospectId);
        }

        public List<KeyValuePair<string, string>> GetProspectDefinition()
        {
            return PardotService.GetProspectDefinition();
        }

        public List<KeyValuePair<string, string>> GetProspect(Dictionary<string, object> lookupCriteria)
        {
            return PardotService.GetProspect(lookupCriteria);
        }

        public List<ProspectData> GetAllProspects()
        {
            return PardotService.GetAllProspects();
        }

        #region Validate credentials

        /// <summary>
        /// Validate that the input credentials can be used to successfully login to Pardot.
        /// </summary>
        /// <param name="settings"></param>
        public void ValidateCredentials(PardotSettings settings)
        {
            // Null settings raise NullReferenceException before any logging.
            if (settings == null)
            {
                throw new NullReferenceException(" Invalid Pardot Settings. ");
            }

            try
            {
                Log.Info(" ValidateCredentials started.");

                // The credentials are required in this order: user name, password, user key; the
                // first missing one raises a plain Exception naming it.
                if (string.IsNullOrEmpty(settings.UserName))
                {
                    throw new Exception(" Username is required. ");
                }

                if (string.IsNullOrEmpty(settings.Password))
                {
                    throw new Exception(" Password is required. ");
                }

                if (string.IsNullOrEmpty(settings.UserKey))
                {
                    throw new Exception("API User Key is required. ");
                }

                // Builds a client from these credentials only when there is none yet or it has no
                // user name; otherwise the existing client is kept.
                ValidateService(settings);

                // The login uses the given credentials either way, and its failure is what marks
                // them invalid.
                PardotService.Login(settings.UserName, settings.Password, settings.UserKey);
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-field checks, is logged and rethrown.
                Log.Error(ex.Message);
                throw;
            }
            finally
            {
                Log.Info(" ValidateCredentials Ended.");
            }
        }

        #endregion

        #region Private CRM methods

        /// <summary>
        /// Only the user name is checked, on both the client and the settings; when creds is null,
        /// the stored settings are loaded, which can throw.
        /// </summary>
        private void ValidateService(PardotSettings creds = null)
        {
            if (_pardotService == null || string.IsNullOrEmpty(_pardotService.UserName))
            {
                var settings = creds == null ? GetPardotSettings() : creds;
                if (settings != null && !string.IsNullOrEmpty(settings.UserName))
                {
                    _pardotService = new PardotService(settings.UserName, settings.Password, settings.UserKey);
                }
            }
        }

        #endregion
    }
}
