// Example site: shows the answers to the host's list, profile and scoring questions.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Example
{
    public class PersonalisationPage : System.Web.UI.Page
    {
        /// <summary>
        /// Queries the active provider and each of its services in turn on every call, with no
        /// caching. It returns one text line per answer, with the profile's columns indented below
        /// the profile line.
        /// </summary>
        protected string Report()
        {
            var provider = Global.Provider;
            var services = Global.Services;
            var text = new StringBuilder();
            text.AppendLine("Name: " + provider.Name);
            text.AppendLine("IsReady: " + provider.IsReady());
            text.AppendLine("Dashboard URL: " + provider.GetDashboardUrl());
            var contactLists = services.ListService.GetContactLists();
            // Contact lists may come back null, which is shown as "(none)". Each list prints as
            // its Id followed by its Name.
            text.AppendLine("Contact lists: " + (contactLists == null ? "(none)" : string.Join(", ", contactLists.Select(l => l.Id + " " + l.Name))));
            text.AppendLine("Database lists: " + string.Join(", ", services.ListService.GetDatabaseLists().Select(l => l.Id + " " + l.Name + " (" + l.ParentName + ")")));
            // Columns are asked for list 0.
            text.AppendLine("List columns: " + string.Join(", ", services.ListService.GetListColumns(0)));
            var profile = services.ProfileService.GetCurrentProfile();
            text.AppendLine("Current profile: " + (profile == null ? "(none)" : profile.Id + " " + profile.Email));
            // With no current profile, "(none)" is written above and no column lines follow.
            if (profile != null)
            {
                foreach (KeyValuePair<string, object> column in profile.Columns)
                {
                    text.AppendLine("    " + column.Key + " = " + column.Value);
                }
            }
            // Materialised once, so the same models are both printed here and indexed by position
            // below.
            var models = services.ScoringService.GetAllScoringModels().ToList();
            text.AppendLine("Scoring models: " + string.Join(", ", models.Select(m => m.Id + " " + m.Name)));
            text.AppendLine("Scoring types: " + string.Join(", ", services.ScoringService.GetAllScoringTypes().Select(t => t.Key + " = " + t.Value)));
            // Scores are asked only for the first model's Id. Each result prints its name and its
            // component key = value pairs.
            foreach (var values in services.ScoringService.GetScoringForProfile(profile, models[0].Id))
            {
                text.AppendLine("Score of the profile in " + values.Name + ": " + string.Join(", ", values.ScoreComponents.Select(c => c.Key + " = " + c.Value)));
            }
            return text.ToString();
        }
    }
}
