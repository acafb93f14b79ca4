// Stand-in for the host framework's provider model, written from its callers here.
using System.Collections.Generic;
using EPiServer.Data.Dynamic;
using EPiServer.Framework.Localization;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.ServiceLocation;
using EPiServer.XForms.Util;

namespace EPiServer.MarketingAutomationIntegration.Core
{
    public interface IProviderSettings
    {
    }

    public interface IProvider
    {
        string Name { get; }
        IProviderSettings Settings { get; }
        void Init(ServiceConfigurationContext serviceConfigurationContext);
        bool IsReady();
        string GetDashboardUrl();
        string GetWebTrackingCode();
        IProviderSettings SaveSettings(IProviderSettings settings);
        void ProcessXFormData(object sender, XFormDataEventArgs e);
        object SaveObject(Dictionary<string, string> profileAttributes, string objectType, int listId = 0, string formName = "");
        void UpsertTrackingCookie(string cookieValue, string objectType = "");
    }

    public abstract class ProviderBase : IProvider
    {
        public abstract string Name { get; }
        public abstract IProviderSettings Settings { get; }
        public abstract void Init(ServiceConfigurationContext serviceConfigurationContext);
        public abstract bool IsReady();
        public abstract string GetDashboardUrl();
        public abstract string GetWebTrackingCode();
        public abstract void ProcessXFormData(object sender, XFormDataEventArgs e);
        public abstract object SaveObject(Dictionary<string, string> profileAttributes, string objectType, int listId = 0, string formName = "");
        public abstract void UpsertTrackingCookie(string cookieValue, string objectType = "");

        /// <summary>Saves the settings object in the host's data store and returns it.</summary>
        public virtual IProviderSettings SaveSettings(IProviderSettings settings)
        {
            DynamicDataStoreFactory.Instance.GetStore(settings.GetType()).Save(settings);
            return settings;
        }

        /// <summary>Returns the form's mapping to a provider, or an empty string for a form mapped to nothing.</summary>
        protected string GetMarketingAutomationDataFromXForm(XFormData formData)
        {
            return formData == null ? string.Empty : formData.MarketingAutomationMapping ?? string.Empty;
        }
    }

    public interface IProviderServices
    {
        IAuthenticationService AuthenticationService { get; }
        IListService ListService { get; }
        IProfileService ProfileService { get; }
        IProgramService ProgramService { get; }
        IScoringService ScoringService { get; }
    }

    public interface IWorkingContext
    {
        IProvider ActiveProvider { get; }
    }

    /// <summary>The host's current context; whoever starts the host sets Current and its active provider.</summary>
    public class WorkingContext : IWorkingContext
    {
        public static WorkingContext Current { get; set; }

        public IProvider ActiveProvider { get; set; }
    }

    public class UserControlBase : System.Web.UI.UserControl
    {
        protected string Translate(string key)
        {
            return LocalizationService.Current.GetString(key);
        }
    }
}

namespace EPiServer.MarketingAutomationIntegration.Core.Enums
{
    public enum ProgramStatus
    {
        Active,
        Inactive
    }
}
