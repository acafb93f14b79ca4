// Example site: plays the host's part, creating the provider, calling Init and making it active.
using System;
using System.Web;
using EPiServer.MarketingAutomationIntegration;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.ServiceLocation;
using StructureMap;

namespace Example
{
    public class Global : HttpApplication
    {
        public static IContainer Container { get; private set; }

        protected void Application_Start(object sender, EventArgs e)
        {
            // The container exists before Init, which receives it through the context. The active
            // provider is published only after Init returns, so Provider and Services are usable
            // only once this method has run.
            Container = new Container();
            var provider = new PardotProvider();
            provider.Init(new ServiceConfigurationContext(Container));
            WorkingContext.Current = new WorkingContext { ActiveProvider = provider };
        }

        public static IProvider Provider
        {
            get { return WorkingContext.Current.ActiveProvider; }
        }

        public static IProviderServices Services
        {
            // Resolved anew on every access. StructureMap throws if the container holds no
            // registration for IProviderServices.
            get { return Container.GetInstance<IProviderServices>(); }
        }
    }
}
