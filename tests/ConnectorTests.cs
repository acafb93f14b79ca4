/*
 * Exercises the connector's PardotService against the local API server that the shared "api"
 * collection fixture starts with fixed credentials and one custom field, favourite_colour. Each
 * test logs in afresh through LoggedIn, saves prospects keyed by email and reads them back by
 * email or id. Because every test in the collection talks to one server, a test that disposes the
 * server or shortens its key lifetime restores it in a finally block before the next test runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EPiServer.MarketingAutomation.Connectors.Pardot;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one Api instance and do not run in parallel with
    /// each other, so changes to the server stay within one test at a time.
    /// </summary>
    [Collection("api")]
    public class ConnectorTests
    {
        private readonly Api _api;
        public ConnectorTests(Api api) { _api = api; }

        /// <summary>
        /// The constructor performs the login itself, which is why a wrong password throws at
        /// construction.
        /// </summary>
        private static PardotService LoggedIn() => new PardotService(Api.Email, Api.Password, Api.UserKey);

        /// <summary>
        /// Email is the field the connector requires, and first_name is a standard field to carry
        /// along.
        /// </summary>
        private static Dictionary<string, string> Fields(string email) =>
            new Dictionary<string, string> { { "email", email }, { "first_name", "Ann" } };

        [Fact]
        public void Login_keeps_the_key_and_a_wrong_password_is_refused()
        {
            Assert.Contains(LoggedIn().GetCustomFields(), f => f.Key == "favourite_colour");
            Assert.Throws<ApplicationException>(() => new PardotService(Api.Email, "wrong", Api.UserKey));
        }

        [Fact]
        public void Prospect_definition_holds_the_custom_fields_sorted_in()
        {
            var service = LoggedIn();
            var names = service.GetProspectDefinition().Select(f => f.Key).ToList();
            Assert.Contains("favourite_colour", names);
            Assert.Contains("email", names);
            // Comparing the names with their own sorted order shows the custom field is merged
            // into the sorted list, not appended at the end.
            Assert.Equal(names.OrderBy(n => n), names);
            // With the server gone the request gets no response, and only the standard fields are left.
            _api.Server.Dispose();
            // The finally block starts a new server with no prospects, so later tests never see a
            // disposed server.
            try { Assert.DoesNotContain(service.GetProspectDefinition(), f => f.Key == "favourite_colour"); }
            finally { _api.Start(); }
        }

        [Fact]
        public void Save_then_read_by_email_and_by_id_and_list_all()
        {
            var service = LoggedIn();
            var id = service.SaveProspect(Fields("read@example.com"));
            var byEmail = service.GetProspect(new Dictionary<string, object> { { "email", "read@example.com" } });
            var byId = service.GetProspect(new Dictionary<string, object> { { "id", id } });
            Assert.Contains(new KeyValuePair<string, string>("id", id), byEmail);
            Assert.Contains(new KeyValuePair<string, string>("email", "read@example.com"), byId);
            Assert.Contains(service.GetAllProspects(), p => p.Email == "read@example.com");
        }

        [Fact]
        public void Save_by_id_updates_and_an_unknown_id_is_retried_by_email()
        {
            var service = LoggedIn();
            var id = service.SaveProspect(Fields("update@example.com"));
            Assert.Equal(id, service.SaveProspect(Fields("update@example.com"), long.Parse(id)));
            // 99999 is an id the server never issued, yet the same id comes back, so the save
            // falls back to matching by email.
            Assert.Equal(id, service.SaveProspect(Fields("update@example.com"), 99999));
        }

        [Fact]
        public void An_expired_key_is_logged_in_again()
        {
            var service = LoggedIn();
            // One second of key lifetime followed by a 1500 ms sleep leaves the login key expired
            // before the save, so the save must log in again to succeed.
            _api.Server.KeyLifetime = TimeSpan.FromSeconds(1);
            try
            {
                Thread.Sleep(1500);
                Assert.False(string.IsNullOrEmpty(service.SaveProspect(Fields("expired@example.com"))));
            }
            finally { _api.Server.KeyLifetime = TimeSpan.FromHours(1); }
        }

        [Fact]
        public void A_missing_or_blank_email_is_refused()
        {
            var service = LoggedIn();
            Assert.Throws<ApplicationException>(() => service.SaveProspect(new Dictionary<string, string> { { "first_name", "Ann" } }));
            // A whitespace-only email counts as blank, just as a missing one does.
            Assert.Throws<ApplicationException>(() => service.SaveProspect(Fields(" ")));
        }

        [Fact]
        public void Queries_before_login_return_empty()
        {
            // The parameterless constructor does not log in: custom fields come back empty while
            // the prospect list comes back null.
            var service = new PardotService();
            Assert.Empty(service.GetCustomFields());
            Assert.Null(service.GetAllProspects());
        }
    }
}
