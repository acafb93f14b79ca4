/*
 * Contract for the prospect connector: callers call Login first, then read the field definitions,
 * fetch one or all prospects, and save a prospect by email, getting back its id.
 */
using EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses;
using System.Collections.Generic;

namespace EPiServer.MarketingAutomation.Connectors.Interfaces
{
    public interface IPardotService
    {
        string UserName { get; set; }
        string Password { get; set; }

        string UserKey { get; set; }

        void Login(string username, string password, string userapikey);
        void Logout();

        List<KeyValuePair<string, string>> GetProspectDefinition();

        List<KeyValuePair<string, string>> GetProspect(Dictionary<string, object> lookupCriteria);

        List<ProspectData> GetAllProspects();

        string SaveProspect(Dictionary<string, string> fields, long prospectId = 0);
    }
}
