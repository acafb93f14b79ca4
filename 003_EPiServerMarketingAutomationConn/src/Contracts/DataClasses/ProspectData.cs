/*
 * Holds one prospect from a query: its email and id, plus every returned field as name/value
 * pairs.
 */
using System.Collections.Generic;

namespace EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses
{
    public class ProspectData
    {
        public string Email { get; set; }
        public string Id { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
    }
}
