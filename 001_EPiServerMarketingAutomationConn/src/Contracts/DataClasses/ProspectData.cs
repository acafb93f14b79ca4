/*
 * Carries one listed prospect: its email and id, plus every returned field as name/value pairs in
 * response order.
 */
using System.Collections.Generic;

namespace EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ProspectData
    {
        public string Email { get; set; }

        public string Id { get; set; }

        public List<KeyValuePair<string, string>> Properties { get; set; }
    }
}
