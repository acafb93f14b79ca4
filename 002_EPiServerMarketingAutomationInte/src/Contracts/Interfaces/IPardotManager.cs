using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Domain;
using System.Collections.Generic;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces
{
    /// <summary>
    /// A collection of methods to retrieve information from the account.
    /// </summary>
    public interface IPardotManager
    {
        /// <summary>
        /// Get all the Pardot Settings.
        /// </summary>
        /// <returns>Returns PardotSettings.</returns>
        PardotSettings GetPardotSettings();

        /// <summary>
        /// Get all the Contact Lists.
        /// </summary>
        /// <returns>Return all of the ContactLists.</returns>
        IEnumerable<IDataList> GetContactLists();

        /// <summary>
        /// Get the Database Lists.
        /// </summary>
        /// <returns>Return the DatabaseLists.</returns>
        IEnumerable<IDataList> GetDatabaseLists();

        /// <summary>
        /// Get the records of the specified list ID.
        /// </summary>
        /// <param name="listId">The specified list ID to get the records of.</param>
        /// <returns>Returns the requested records.</returns>
        IEnumerable<KeyValuePair<string, string>> GetListColumnRecords(int listId);

        /// <summary>
        /// Get all the list columns using a list ID..
        /// </summary>
        /// <param name="listId">The list ID to get the list columns for.</param>
        /// <returns>Returns all of the found columns.</returns>
        IEnumerable<string> GetListColumns(int listId);

        /// <summary>
        /// Get all the Prospect Columns.
        /// </summary>
        /// <returns>Returns the ProspectColumns.</returns>
        List<KeyValuePair<string, string>> GetProspectDefinition();

        /// <summary>
        /// Get the Prospect that is identified by the ProspectId.
        /// </summary>
        /// <param name="lookupCriteria">The criteria that uniquely identifies a profile.</param>
        /// <returns>Returns a list of the Prospect values.</returns>
        List<KeyValuePair<string, string>> GetProspect(Dictionary<string, object> lookupCriteria);

        /// <summary>
        /// Retrieves all prospect data
        /// </summary>
        List<ProspectData> GetAllProspects();

        /// <summary>
        /// Creates or updates a prospect in Pardot
        /// </summary>
        string SaveProspect(Dictionary<string, string> prospectProperties, long prospectId = 0);

        /// <summary>
        /// Validates the settings against Pardot API.
        /// </summary>
        void ValidateCredentials(PardotSettings settings);
    }
}
