// Stand-in for the host framework's domain types, written from their callers here.
using System.Collections.Generic;

namespace EPiServer.MarketingAutomationIntegration.Domain
{
    public interface IDataList
    {
        int Id { get; set; }
        string Name { get; set; }
        string ParentName { get; set; }
        FeatureSupport FeatureSupport { get; set; }
    }

    public class FeatureSupport
    {
        public bool IsSupportedInVisitorGroups { get; set; }
        public bool IsSupportedInDynamicContent { get; set; }
    }

    public class Profile
    {
        public long Id { get; set; }
        public string Email { get; set; }
        public Dictionary<string, object> Columns { get; set; }
    }

    public class ScoringModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ScoringModelValues
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public IEnumerable<ScoreComponentValue> ScoreComponents { get; set; }
    }

    public class ScoreComponentValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public interface IProgram
    {
    }

    public interface IInProgram
    {
    }
}
