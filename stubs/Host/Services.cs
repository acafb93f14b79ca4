// Stand-in for the host framework's service contracts, written from the classes here that implement them.
using System.Collections.Generic;
using EPiServer.MarketingAutomationIntegration.Core.Enums;
using EPiServer.MarketingAutomationIntegration.Domain;

namespace EPiServer.MarketingAutomationIntegration.Services
{
    public interface IAuthenticationService
    {
        string GetOAuthToken(bool ignoreCache);
    }

    public interface IListService
    {
        IEnumerable<IDataList> GetContactLists();
        IEnumerable<IDataList> GetDatabaseLists();
        IEnumerable<KeyValuePair<string, string>> GetListColumnRecords(int listId);
        IEnumerable<string> GetListColumns(int listId);
        IEnumerable<IDataList> GetDatabases();
        IEnumerable<string> GetFilteredListColumns(int listId);
        IEnumerable<IDataList> GetLists();
    }

    public interface IProfileService
    {
        bool AddProfileToList(int listId, long profileId);
        string CreateProfile(Profile newProfile);
        Profile GetCurrentProfile();
        Profile GetCurrentProfileFromSource(int sourceId);
        Profile GetProfile(int databaseId, long profileId);
        bool OptInProfile(int databaseId, long profileId);
        bool OptOutProfile(int databaseId, long profileId);
        bool RemoveProfile(int databaseId, long profileId);
        bool UpdateProfile(int databaseId, long profileId, Dictionary<string, object> fieldsToUpdate, bool addMissingColumns);
    }

    public interface IProgramService
    {
        void CreateProgram(IProgram newProgram);
        IEnumerable<IProgram> GetAllPrograms();
        IEnumerable<IInProgram> GetProgramsByProfileAndStatus(Profile profile, ProgramStatus status);
        IEnumerable<IProgram> GetProgramsByStatus(ProgramStatus status);
    }

    public interface IScoringService
    {
        IEnumerable<ScoringModel> GetAllScoringModels();
        IEnumerable<KeyValuePair<string, string>> GetAllScoringTypes();
        IEnumerable<ScoringModelValues> GetScoringForProfile(Profile profile, int modelId);
        IEnumerable<KeyValuePair<string, string>> GetScoringRank(string scoringModelId);
    }
}
