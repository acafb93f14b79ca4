/*
 * Holds one Pardot list or database entry: its numeric id, its name, its parent name and the
 * features it supports.
 */
using System.Web;
using EPiServer.MarketingAutomationIntegration.Domain;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses
{
    public class PardotDataList : IDataList
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ParentName { get; set; }

        public FeatureSupport FeatureSupport { get; set; }

    }
}
