/*
 * Declares the prospect service contract: the credentials, sign-in and sign-out, the standard
 * field list, reading one prospect by a lookup entry, listing all prospects, and saving one
 * prospect from a field map.
 */
using System;
using System.Collections.Generic;
using EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses;

namespace EPiServer.MarketingAutomation.Connectors.Interfaces
{
    public interface IPardotService
    {
        string UserName { get; set; }

        string Password { get; set; }

        string UserKey { get; set; }

        void Login(string username, string password, string userapikey);
        void Logout();
        List<KeyValuePair<String, String>> GetProspectDefinition();
        List<KeyValuePair<string, string>> GetProspect(Dictionary<String, object> lookupCriteria);
        List<ProspectData> GetAllProspects();
        void SaveProspect(Dictionary<String, String> fields);
    }
}
