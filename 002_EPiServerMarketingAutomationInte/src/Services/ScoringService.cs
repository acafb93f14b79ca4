/*
 * Presents the prospect score as one fixed scoring model. The model has a constant id and a
 * localized name, and its only score type is the total score. GetScoringForProfile reads the
 * "score" column from a Profile's columns and wraps it as that model's single total-score
 * component.
 */
using EPiServer.Framework.Localization;
using EPiServer.MarketingAutomationIntegration.Domain;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using log4net;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Services
{
    [ServiceConfiguration(typeof(IScoringService))]
    public class ScoringService : IScoringService
    {
        private ILog _log;
        private ILog Log
        {
            get { return _log ?? (_log = LogManager.GetLogger(typeof(ScoringService))); }
        }

        /// <summary>
        /// Every model this service returns carries this fixed id, whatever id the caller asks for.
        /// </summary>
        private const int ScoringModelId = 10000;
        /// <summary>
        /// These localized strings are resolved once, when each instance is constructed, and not on
        /// every call.
        /// </summary>
        private readonly string ScoringModelName = LocalizationService.Current.GetString("/EPiServer/pardot/visitorgroups/criteria/scoring/scoringmodelname");
        private readonly string TotalScoreKey = LocalizationService.Current.GetString("/EPiServer/pardot/visitorgroups/criteria/scoring/scoretype/totalscore");

        /// <summary>
        /// Initialize a new instance of the ScoringService.
        /// </summary>
        public ScoringService()
        {
        }

        internal ScoringService(ILog log)
        {
            _log = log;
        }

        public IEnumerable<ScoringModel> GetAllScoringModels()
        {            
            return new List<ScoringModel>{new ScoringModel{ Name=ScoringModelName, Id=ScoringModelId }};
        }

        public IEnumerable<KeyValuePair<string, string>> GetAllScoringTypes()
        {
            // The key and the display text come from the same resource path, so both hold the same
            // localized text.
            return new List<KeyValuePair<string, string>>{ new KeyValuePair<string, string>(TotalScoreKey, LocalizationService.Current.GetString("/EPiServer/pardot/visitorgroups/criteria/scoring/scoretype/totalscore"))};
        }

        /// <summary>
        /// modelId is not consulted. For example, Columns["score"] = 42 yields one model with a
        /// component whose Key is TotalScoreKey and whose Value is "42". A null profile, null
        /// columns or a missing "score" key (as the dictionary's comparer sees it) yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<ScoringModelValues> GetScoringForProfile(Profile profile, int modelId)
        {
            if (profile == null || profile.Columns == null)
            {
                return Enumerable.Empty<ScoringModelValues>();
            }
            object value;
            if (!profile.Columns.TryGetValue("score", out value))
            {
                return Enumerable.Empty<ScoringModelValues>();
            }
            var scoreComponents = new List<ScoreComponentValue> {new ScoreComponentValue { Key = TotalScoreKey, Value = value.ToString()}};
            return new List<ScoringModelValues> {new ScoringModelValues { Name = ScoringModelName, Id= ScoringModelId, ScoreComponents = scoreComponents}};
        }

        /// <summary>
        /// Score ranks are not supported; calling this always throws.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public IEnumerable<KeyValuePair<string, string>> GetScoringRank(string scoringModelId)
        {
            throw new System.NotImplementedException();
        }
    }
}
