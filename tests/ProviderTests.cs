/*
 * Tests the hosted PardotProvider through HostTest, which clears every stored PardotSettings,
 * registers the provider's services in a fresh container, makes it the active provider and opens a
 * request before each test. Most tests call StoreAccount first, which validates the fixture's
 * credentials against the local API server and stores them. Post feeds form data through
 * ProcessXFormData the way the host does, and Prospect reads the result back by email with a new
 * PardotManager. ResponseCookie reports the tracking cookie written to the current response, and
 * Request opens a new request that can carry one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using EPiServer.Data.Dynamic;
using EPiServer.MarketingAutomationIntegration.Helpers;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Pardot.Framework;
using EPiServer.MarketingAutomationIntegration.Services;
using EPiServer.XForms.Util;
using Xunit;

namespace Tests
{
    public class ProviderTests : HostTest
    {
        /// <summary>
        /// Fields come as name and value pairs; for example ("email", "a@b", "first_name", "Ann")
        /// builds an instance element holding email and first_name children. The mapping names the
        /// target object, such as "Pardot/Prospect".
        /// </summary>
        private void Post(string mapping, params string[] fields)
        {
            var data = new XmlDocument();
            var instance = data.AppendChild(data.CreateElement("instance"));
            for (int i = 0; i < fields.Length; i += 2) instance.AppendChild(data.CreateElement(fields[i])).InnerText = fields[i + 1];
            Provider.ProcessXFormData(this, new XFormDataEventArgs(new XFormData { Data = data, MarketingAutomationMapping = mapping }));
        }

        /// <summary>
        /// The fields come back as key/value pairs and are turned into a dictionary so tests can
        /// index them by name.
        /// </summary>
        private Dictionary<string, string> Prospect(string email) =>
            new PardotManager().GetProspect(new Dictionary<string, object> { { "email", email } }).ToDictionary(f => f.Key, f => f.Value);

        [Fact]
        public void Init_registers_the_services_in_the_container()
        {
            // Only the list service is checked for its Pardot type; the others only need to be
            // registered.
            Assert.IsType<EPiServer.MarketingAutomationIntegration.Pardot.Services.ListService>(Services.ListService);
            Assert.NotNull(Services.ProfileService);
            Assert.NotNull(Services.ProgramService);
            Assert.NotNull(Services.ScoringService);
            Assert.NotNull(Services.AuthenticationService);
        }

        [Fact]
        public void Name_comes_from_the_language_file_and_IsReady_follows_the_stored_account()
        {
            Assert.Equal("Prospect connector", Provider.Name);
            // The HostTest constructor deleted all stored settings, so the provider is not ready
            // until StoreAccount saves an account.
            Assert.False(Provider.IsReady());
            StoreAccount();
            Assert.True(Provider.IsReady());
        }

        [Fact]
        public void Settings_are_validated_stored_encrypted_and_read_back_plain()
        {
            StoreAccount();
            var stored = DynamicDataStoreFactory.Instance.GetStore(typeof(PardotSettings)).LoadAll<PardotSettings>().Single();
            // Only the stored copy of the password is encrypted; the Settings property hands it
            // back in plain text.
            Assert.True(SecurityHelper.IsEncrypted(stored.Password));
            var settings = (PardotSettings)Provider.Settings;
            Assert.Equal(Api.Email, settings.UserName);
            Assert.Equal(Api.Password, settings.Password);
        }

        [Fact]
        public void Settings_with_a_blank_field_or_a_wrong_password_are_refused_and_nothing_is_stored()
        {
            // Assert.Throws matches the exact type: a blank field raises a plain Exception, while
            // a wrong password raises the ApplicationException from the login.
            Assert.Throws<Exception>(() => Provider.SaveSettings(new PardotSettings { UserName = Api.Email, Password = "", UserKey = Api.UserKey }));
            Assert.Throws<ApplicationException>(() => Provider.SaveSettings(new PardotSettings { UserName = Api.Email, Password = "wrong", UserKey = Api.UserKey }));
            Assert.Null(Provider.Settings);
        }

        [Fact]
        public void Dashboard_url_is_the_settings_page_until_an_account_is_stored()
        {
            // Before an account is stored, the URL points to the admin page on the current
            // request's host.
            Assert.Equal("http://127.0.0.1:8080/Admin.aspx", Provider.GetDashboardUrl());
            StoreAccount();
            Assert.Equal("https://pi.pardot.com/user/login", Provider.GetDashboardUrl());
        }

        [Fact]
        public void A_form_post_saves_the_prospect_and_sets_the_tracking_cookie()
        {
            StoreAccount();
            // The element name favourite__colour arrives on the prospect as favourite_colour,
            // while first_name is read back under the XML-encoded form of "first name",
            // first_x0020_name.
            Post("Pardot/Prospect", "email", "form@example.com", "first_name", "Ann", "favourite__colour", "red");
            var prospect = Prospect("form@example.com");
            // The tracking cookie holds the prospect id.
            Assert.Equal(prospect["id"], ResponseCookie);
            Assert.Equal("red", prospect["favourite_colour"]);
            Assert.Equal("Ann", prospect[XmlConvert.EncodeLocalName("first name")]);
        }

        [Fact]
        public void A_form_post_refuses_an_invalid_email_and_drops_an_empty_one()
        {
            StoreAccount();
            Assert.Throws<ArgumentException>(() => Post("Pardot/Prospect", "email", "not-an-email"));
            // An empty email passes the form check but is refused by the connector's blank-email
            // rule, and neither failure writes a cookie.
            Assert.Throws<ApplicationException>(() => Post("Pardot/Prospect", "email", "", "first_name", "Ann"));
            Assert.Null(ResponseCookie);
        }

        [Fact]
        public void A_form_mapped_to_nothing_leaves_no_prospect_and_no_cookie()
        {
            StoreAccount();
            // An empty mapping saves nothing, so the later lookup by email throws.
            Post("", "email", "unmapped@example.com");
            Assert.Null(ResponseCookie);
            Assert.ThrowsAny<Exception>(() => Prospect("unmapped@example.com"));
        }

        [Fact]
        public void SaveObject_and_UpsertTrackingCookie_as_the_host_calls_them()
        {
            StoreAccount();
            var id = (string)Provider.SaveObject(new Dictionary<string, string> { { "email", "object@example.com" } }, "Prospect");
            Provider.UpsertTrackingCookie(id);
            Assert.Equal(Prospect("object@example.com")["id"], id);
            Assert.Equal(id, ResponseCookie);
            // The new request already carries the cookie, and the second upsert sets its expiry
            // more than eleven months ahead.
            Request(id);
            Provider.UpsertTrackingCookie(id);
            Assert.True(HttpContext.Current.Response.Cookies["_pardotmai_trk"].Expires > DateTime.Now.AddMonths(11));
        }

        [Fact]
        public void Lists_and_columns_hold_the_field_definition()
        {
            StoreAccount();
            var lists = Services.ListService;
            Assert.Equal("Prospect", lists.GetContactLists().Single().Name);
            Assert.Equal("Pardot.Prospect", lists.GetDatabaseLists().Single().ParentName);
            Assert.Contains("favourite_colour", lists.GetListColumns(0));
            Assert.Contains(lists.GetListColumnRecords(0), f => f.Key == "email");
        }

        [Fact]
        public void Contact_lists_only_while_the_provider_is_active_and_ready()
        {
            // With no stored account the lists are null; once an account is stored, clearing the
            // active provider makes them null again.
            Assert.Null(Services.ListService.GetContactLists());
            StoreAccount();
            EPiServer.MarketingAutomationIntegration.Core.WorkingContext.Current.ActiveProvider = null;
            Assert.Null(Services.ListService.GetContactLists());
        }

        [Fact]
        public void Current_profile_by_an_id_cookie_an_email_cookie_or_none()
        {
            StoreAccount();
            var id = new PardotManager().SaveProspect(new Dictionary<string, string> { { "email", "profile@example.com" } });
            var profiles = Services.ProfileService;
            // The constructor's request carried no cookie, so there is no current profile.
            Assert.Null(profiles.GetCurrentProfile());
            Request(id);
            Assert.Equal("profile@example.com", profiles.GetCurrentProfile().Email);
            // A cookie holding the email resolves to the same prospect as one holding the id.
            Request("profile@example.com");
            var profile = profiles.GetCurrentProfile();
            Assert.Equal(long.Parse(id), profile.Id);
            Assert.Equal("profile@example.com", profile.Columns["email"]);
        }

        [Fact]
        public void Scoring_gives_the_model_and_the_total_score_of_a_profile()
        {
            // No account is stored here, so the scoring model and types come back without an API
            // login.
            var scoring = Services.ScoringService;
            var model = scoring.GetAllScoringModels().Single();
            Assert.Equal(10000, model.Id);
            Assert.Equal("Prospect score", model.Name);
            Assert.Equal("Total score", scoring.GetAllScoringTypes().Single().Key);
            var profile = new EPiServer.MarketingAutomationIntegration.Domain.Profile { Columns = new Dictionary<string, object> { { "score", "7" } } };
            Assert.Equal("7", scoring.GetScoringForProfile(profile, 10000).Single().ScoreComponents.Single().Value);
            // The score is read from the profile's score column, so without that column no scoring
            // is returned.
            profile.Columns.Remove("score");
            Assert.Empty(scoring.GetScoringForProfile(profile, 10000));
        }
    }
}
