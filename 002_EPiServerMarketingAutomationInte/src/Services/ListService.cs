/*
 * Answers list queries for the framework by passing them to a lazily created PardotManager. Only
 * GetContactLists checks that Pardot is the active, ready provider; the other methods call the
 * manager directly. The alias methods GetLists, GetDatabases and GetFilteredListColumns reuse the
 * matching methods without extra filtering.
 */
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using System.Collections.Generic;
using EPiServer.MarketingAutomationIntegration.Domain;
using log4net;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces;
using EPiServer.MarketingAutomationIntegration.Pardot.Framework;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Services
{
    [ServiceConfiguration(typeof(IListService))]
    public class ListService : IListService
    {
        private ILog _log;
        private IWorkingContext _workingContext;
        private IPardotManager _pardotManager;

        private ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger(typeof(ListService))); }
        }

        /// <summary>
        /// Falls back to WorkingContext.Current the first time it is read.
        /// </summary>
        private IWorkingContext workingContext
        {
            get { return _workingContext ?? (_workingContext = WorkingContext.Current); }
        }

        private IPardotManager PardotManager
        {
            get { return _pardotManager ?? (_pardotManager = new PardotManager()); }
        }

        public ListService() { }

        /// <summary>
        /// Test constructor that injects the logger, manager and working context.
        /// </summary>
        internal ListService(ILog log, IPardotManager pardotManager, IWorkingContext workingContext)
        {
            _log = log;
            _pardotManager = pardotManager;
            _workingContext = workingContext;
        }

        public IEnumerable<IDataList> GetContactLists()
        {
            var activeProvider = workingContext.ActiveProvider;
            if (activeProvider is PardotProvider && activeProvider.IsReady())
            {
                return PardotManager.GetContactLists();
            }
            // Returns null, not an empty list, when another provider is active or Pardot lacks
            // credentials.
            return null;
        }

        public IEnumerable<IDataList> GetDatabaseLists()
        {
            return PardotManager.GetDatabaseLists();
        }


        public IEnumerable<KeyValuePair<string, string>> GetListColumnRecords(int listId)
        {
            // listId is passed on, but the manager ignores it and returns the full prospect
            // definition.
            return PardotManager.GetListColumnRecords(listId);
        }

        public IEnumerable<string> GetListColumns(int listId)
        {
            return PardotManager.GetListColumns(listId);
        }


        public IEnumerable<IDataList> GetDatabases()
        {
            return PardotManager.GetDatabaseLists();
        }

        public IEnumerable<string> GetFilteredListColumns(int listId)
        {
            return GetListColumns(listId);
        }

        public IEnumerable<IDataList> GetLists()
        {
            return GetContactLists();
        }
    }
}
