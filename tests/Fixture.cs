using System;
using System.IO;
using System.Linq;
using System.Web;
using EPiServer.Data.Dynamic;
using EPiServer.MarketingAutomationIntegration;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.ServiceLocation;
using StructureMap;
using Xunit;

namespace Tests
{
    /// <summary>The API stand-in on the port of App.config, in a test domain set up as the hosted site.</summary>
    public class Api : IDisposable
    {
        public const string Email = "admin@example.com", Password = "secret", UserKey = "userkey1";
        public ApiStandIn.ApiStandIn Server;

        public Api()
        {
            // Mono's System.Web reads appSettings from web.config once loaded; these mark the test
            // domain as the hosted site whose root is the output folder, where App.config is copied.
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            Start();
        }

        /// <summary>Starts a new stand-in, with no prospects, on the port.</summary>
        public void Start()
        {
            Server = new ApiStandIn.ApiStandIn(18432, Email, Password, UserKey, new[] { "favourite_colour" }, TimeSpan.FromHours(1));
            Server.Start();
        }
        public void Dispose() { Server.Dispose(); }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<Api> { }

    /// <summary>The host's start as the example site does it, with a request for the cookie jobs.</summary>
    [Collection("api")]
    public abstract class HostTest
    {
        protected readonly Container Container = new Container();
        protected readonly PardotProvider Provider = new PardotProvider();

        protected HostTest()
        {
            var store = DynamicDataStoreFactory.Instance.GetStore(typeof(PardotSettings));
            foreach (var stored in store.LoadAll<PardotSettings>().ToList()) store.Delete(stored.Id);
            Provider.Init(new ServiceConfigurationContext(Container));
            WorkingContext.Current = new WorkingContext { ActiveProvider = Provider };
            Request(null);
        }

        protected IProviderServices Services => Container.GetInstance<IProviderServices>();

        protected void StoreAccount()
        {
            Provider.SaveSettings(new PardotSettings { UserName = Api.Email, Password = Api.Password, UserKey = Api.UserKey });
        }

        /// <summary>A new request to the site, with the tracking cookie when one is given.</summary>
        protected void Request(string trackingCookie)
        {
            var request = new HttpRequest("", "http://127.0.0.1:8080/Form.aspx", "");
            if (trackingCookie != null) request.Cookies.Add(new HttpCookie("_pardotmai_trk", trackingCookie));
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
        }

        protected string ResponseCookie => HttpContext.Current.Response.Cookies.AllKeys.Contains("_pardotmai_trk")
            ? HttpContext.Current.Response.Cookies["_pardotmai_trk"].Value : null;
    }
}
