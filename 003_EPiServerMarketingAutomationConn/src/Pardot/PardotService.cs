/*
 * Signs in to the Pardot prospect API with a form POST, keeps the returned API key, and uses it
 * with the user key to read one prospect, query all prospects, or upsert a prospect by email.
 * Every request goes through GetResponseObject, which sends it and returns the raw XML body. Each
 * caller then parses that body and checks that the rsp element's stat attribute is "ok". Login
 * must succeed first: until APIKey is set, the data methods log an error and return an empty list,
 * null, or nothing. Each call overwrites the shared apiUrl field before building its request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;
using EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses;
using EPiServer.MarketingAutomation.Connectors.Interfaces;
using log4net;

namespace EPiServer.MarketingAutomation.Connectors.Pardot
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PardotService : IPardotService
    {
        /// <summary>
        /// Set by each public method to the endpoint it calls; GetProspect and SaveProspect then
        /// append path segments to it.
        /// </summary>
        private string apiUrl = String.Empty;
        private ILog _log = null;
        /// <summary>
        /// Sent as the User-Agent header on every request built in GetResponseObject.
        /// </summary>
        private string UserAgent = "EPiServer Pardot Provider";

        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserKey { get; set; }
        /// <summary>
        /// Filled by Login from the api_key element of a successful reply; the data methods refuse
        /// to run while it is null or empty.
        /// </summary>
        private string APIKey { get; set; }
        /// <summary>
        /// Creates the log4net logger on first use, unless the internal constructor has already
        /// injected one.
        /// </summary>
        private ILog Log { get { return this._log ?? (this._log = LogManager.GetLogger(typeof(PardotService))); } }
        public PardotService()
        {

        }
        /// <summary>
        /// Logs in at once, so APIKey is ready before any data call made on this instance.
        /// </summary>
        public PardotService(string userName, string password, string userKey)
        {
            this.UserName = userName;
            this.Password = password;
            this.UserKey = userKey;
            this.Login(this.UserName, this.Password, this.UserKey);

        }
        /// <summary>
        /// Stores the credentials and an injected logger without calling Login, so APIKey stays
        /// empty until Login is called explicitly.
        /// </summary>
        internal PardotService(string username, string password, string userkey, ILog logMock)
        {
            _log = logMock;
            this.UserName = username;
            this.Password = password;
            this.UserKey = userkey;
        }

        /// <summary>
        /// Posts the credentials as a URL-encoded form body and keeps the API key from the reply.
        /// Example: a password of "a&amp;b" is sent as "a%26b", so it cannot split the form into
        /// extra fields.
        /// </summary>
        public void Login(string username, string password, string userapikey)
        {
            apiUrl = "https://pi.pardot.com/api/login/version/3";

            try
            {
                string strResponse = GetResponseObject(apiUrl, "POST",
                    "email=" + HttpUtility.UrlEncode(username) + "&password=" + HttpUtility.UrlEncode(password) + "&user_key=" + HttpUtility.UrlEncode(userapikey));

                XDocument doc = XDocument.Parse(strResponse);
 
                // Takes the stat attribute of the first rsp element; only the exact value "ok"
                // counts as success.
                var statattribute = doc.Descendants("rsp").FirstOrDefault().Attribute("stat").Value;

                if (!string.IsNullOrEmpty(statattribute) && statattribute == "ok")
                {
                    string apikey = doc.Descendants("api_key").FirstOrDefault().Value;
                    // APIKey is assigned before the empty check, so an ok reply with an empty
                    // api_key leaves APIKey empty and the data methods keep refusing to run.
                    this.APIKey = apikey;
                    if (string.IsNullOrEmpty(apikey))
                    {
                        throw new ApplicationException("Could not connect to Pardot. The credentials entered are incorrect.");
                    }
                }
                else
                {
                    throw new ApplicationException("Could not connect to Pardot. The credentials entered are incorrect.");
                }
            }
            catch (WebException e)
            {
                // HttpWebRequest.GetResponse throws WebException for error status codes; the
                // attached HTTP response, when present, carries the status that separates a
                // rejected login from other failures.
                var response = e.Response as HttpWebResponse;

                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Log.ErrorFormat("Could not connect to Pardot. (Error 401 - Unauthorized)");
                    throw new ApplicationException("Could not connect to Pardot. (Error 401 - Unauthorized)");
                }
                else
                {
                    Log.ErrorFormat("Could not connect to Pardot: " + e.Message);
                    throw new ApplicationException("Could not connect to Pardot: " + e.Message);
                }
            }
        }

        public void Logout()
        {
        }

        /// <summary>
        /// Returns the fixed list of standard prospect field names; no request is made.
        /// </summary>
        public List<KeyValuePair<String, String>> GetProspectDefinition()
        {
            return GetProspectProperties();
        }

        /// <summary>
        /// Reads one prospect and returns its child elements as name/value pairs in document order.
        /// Returns an empty list when the keys are missing or stat is not ok.
        /// </summary>
        public List<KeyValuePair<String, String>> GetProspect(Dictionary<String, object> lookupCriteria)
        {
            var propertyList = new List<KeyValuePair<String, String>>();
            if ((string.IsNullOrEmpty(this.UserKey)) || (string.IsNullOrEmpty(this.APIKey)))
            {
                this.Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return propertyList;
            }

            apiUrl = "https://pi.pardot.com/api/prospect/version/3/do/read/";

            string value = string.Empty;
            string key = string.Empty;
            // Only the first entry of lookupCriteria is used; any others are ignored.
            foreach (KeyValuePair<string, object> item in lookupCriteria)
            {
                value = item.Value.ToString();
                key = item.Key;
                break;
            }

            // Builds the read path: {"id": 42} gives "id/42" and {"email": x} gives "email/x". Any
            // other key leaves the bare value, so {"crm": 5} appends just "5".
            switch (key)
            {
                case "email":
                    value = "email/" + HttpUtility.UrlEncode(value);
                    break;
                case "id":
                    value = "id/" + value;
                    break;
            }

            apiUrl += value;

            // Both keys travel in the query string of a GET with no body.
            string strResponse = GetResponseObject(apiUrl + "?user_key=" + UserKey + "&api_key=" + APIKey, "GET", "");

            XDocument doc = XDocument.Parse(strResponse);
            var statattribute = doc.Descendants("rsp").FirstOrDefault().Attribute("stat").Value;
            if (!string.IsNullOrEmpty(statattribute) && statattribute == "ok")
            {
                // Only the first prospect element in the reply is read.
                var xmlEntities = doc.Descendants("prospect").FirstOrDefault();

                propertyList = (from attributes in xmlEntities.Elements()
                                select
                                   new KeyValuePair<string, string>(attributes.Name.ToString(),
                                    attributes.Value)).ToList();
            }
            else
            {
                this.Log.ErrorFormat("Pardot: Error while retrieving the prospect");
            }

            return propertyList;
        }

        /// <summary>
        /// Queries all prospects and maps each prospect element to a ProspectData holding its
        /// email, its id and every child element. Returns null, not an empty list, when the keys
        /// are missing or stat is not ok.
        /// </summary>
        public List<ProspectData> GetAllProspects()
        {
            List<ProspectData> prospects = null;
            if ((string.IsNullOrEmpty(this.UserKey)) || (string.IsNullOrEmpty(this.APIKey)))
            {
                this.Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return prospects;
            }

            apiUrl = "https://pi.pardot.com/api/prospect/version/3/do/query";

            string strResponse = GetResponseObject(apiUrl + "?user_key=" + UserKey + "&api_key=" + APIKey, "GET", "");

            XDocument doc = XDocument.Parse(strResponse);
            var statattribute = doc.Descendants("rsp").FirstOrDefault().Attribute("stat").Value;

            if (!string.IsNullOrEmpty(statattribute) && statattribute == "ok")
            {
                prospects = new List<ProspectData>();
                // Descendants finds prospect elements at any depth in the reply.
                var xmlEntities = doc.Descendants("prospect");
                foreach (XElement prospect in xmlEntities)
                {
                    List<KeyValuePair<String, String>> returnItem =
                        (from attributes in prospect.Elements()
                         select
                           new KeyValuePair<string, string>(attributes.Name.ToString(),
                            attributes.Value)).ToList();

                    // FirstOrDefault on a KeyValuePair sequence yields a default pair when no
                    // email child exists, so Email becomes null rather than throwing; the id
                    // lookup below works the same way.
                    var retEmail =
                        returnItem.Where(x => x.Key == "email").FirstOrDefault();
                    string email = retEmail.Value;

                    var retId =
                       returnItem.Where(x => x.Key == "id").FirstOrDefault();
                    string id = retId.Value;

                    prospects.Add(new ProspectData()
                    {
                        Email = email,
                        Id = id,
                        Properties = returnItem
                    });
                }
            }
            else
            {
                this.Log.ErrorFormat("Pardot: Error while retrieving the list of prospects");
            }

            return prospects;

        }

        /// <summary>
        /// Upserts a prospect keyed by email: the email goes in the URL path and the other fields
        /// go in the form body. Logs and returns when the keys are missing or fields is null;
        /// throws when the email is empty or the reply's stat is not ok.
        /// </summary>
        public void SaveProspect(Dictionary<String, String> fields)
        {
            if ((string.IsNullOrEmpty(this.UserKey)) || (string.IsNullOrEmpty(this.APIKey)))
            {
                this.Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return;
            }
            if (fields == null)
            {
                this.Log.ErrorFormat("Required field(s) are not provided.");
                return;
            }

            apiUrl = "https://pi.pardot.com/api/prospect/version/3/do/upsert/email";

            // The dictionary indexer throws KeyNotFoundException when there is no email key; a
            // value that is present but null or empty is caught by the check below.
            string prospectEmail = fields["email"];
            if (string.IsNullOrEmpty(prospectEmail))
            {
                this.Log.ErrorFormat("Primary required field is not supplied.");
                throw (new Exception("Primary required field is not supplied."));
            }
            // The email is URL-encoded, so characters such as + or / become %2b and %2f and cannot
            // alter the path.
            apiUrl = apiUrl + "/" + HttpUtility.UrlEncode(prospectEmail);

            string postData = string.Empty;

            postData += "user_key=" + UserKey + "&api_key=" + APIKey;

            // Example: {email: x, id: "7", job_title: "Head of Sales"} adds only
            // "&job_title=Head+of+Sales". The email is already in the path, id is dropped, and
            // entries with an empty key or a null value are skipped.
            foreach (var entity in fields)
            {
                if ((!string.IsNullOrEmpty(entity.Key)) && (entity.Value != null) &&
                    (entity.Key != "email") && (entity.Key != "id"))
                {
                    postData += "&" + entity.Key + "=" + HttpUtility.UrlEncode(entity.Value);
                }
            }

            string strResponse = GetResponseObject(apiUrl, "POST", postData);
            XDocument doc = XDocument.Parse(strResponse);

            var statattribute = doc.Descendants("rsp").FirstOrDefault().Attribute("stat").Value;

            if (!string.IsNullOrEmpty(statattribute) && statattribute == "ok")
            {
                var message = string.Format("Prospect Successfuly Created: with email {0}", prospectEmail);
                this.Log.InfoFormat(message);
                return;
            }

            this.Log.ErrorFormat("Error Saving a Prospect");
            throw (new Exception("Error Saving a Prospect"));
        }

        /// <summary>
        /// Sends one request and returns the body as a string when the status is 200 OK; any other
        /// success status yields an empty string, and a failure while reading is logged and thrown
        /// on. Only POST and PUT write messagebody, as UTF-8, to the request stream, while GET and
        /// DELETE send no body.
        /// Error statuses make GetResponse throw WebException, which is outside the try block and
        /// so reaches the caller.
        /// </summary>
        private string GetResponseObject(String apiurl, String method, String messagebody = "")
        {
            String responseString = string.Empty;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiurl);
            // Upper-casing lets callers pass "post" and still reach the POST branch.
            request.Method = method.ToUpper();
            request.UserAgent = UserAgent;
            request.ContentType = "application/x-www-form-urlencoded";
            switch (request.Method)
            {
                case "GET":
                    break;

                case "DELETE":
                    break;

                case "PUT":
                case "POST":
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        byte[] data = Encoding.UTF8.GetBytes(messagebody);
                        reqStream.Write(data, 0, data.Length);
                    }
                    break;

                default:
                    break;
            }

            var response = (HttpWebResponse)request.GetResponse();
            try
            {
                var statusCode = response.StatusCode;
                if (statusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        StreamReader responseStream = new StreamReader(response.GetResponseStream());
                        responseString = responseStream.ReadToEnd();
                        responseStream.Close();
                    }
                    catch (Exception ex)
                    {
                        this.Log.ErrorFormat(string.Format("Error Reading response content: {0}",
                            ex.Message));
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.ErrorFormat(ex.Message);
                throw;
            }
            finally
            {
                response.Close();
            }
            return responseString;
        }

        /// <summary>
        /// Builds a new list on each call, pairing each standard field name with itself as both key
        /// and value.
        /// </summary>
        private List<KeyValuePair<String, String>> GetProspectProperties()
        {
            return new List<KeyValuePair<String, String>>()
            {
                // Ref: http://developer.pardot.com/kb/api-version-3/fields
                new KeyValuePair<String, String>("email", "email"),
                new KeyValuePair<String, String>("id", "id"),
                new KeyValuePair<String, String>("campaign_id", "campaign_id"),
                new KeyValuePair<String, String>("salutation", "salutation"),
                new KeyValuePair<String, String>("first_name", "first_name"),
                new KeyValuePair<String, String>("last_name", "last_name"),
                new KeyValuePair<String, String>("password", "password"),
                new KeyValuePair<String, String>("company", "company"),
                new KeyValuePair<String, String>("prospect_account_id", "prospect_account_id"),
                new KeyValuePair<String, String>("website", "website"),
                new KeyValuePair<String, String>("job_title", "job_title"),
                new KeyValuePair<String, String>("department", "department"),
                new KeyValuePair<String, String>("country", "country"),
                new KeyValuePair<String, String>("address_one", "address_one"),
                new KeyValuePair<String, String>("address_two", "address_two"),
                new KeyValuePair<String, String>("city", "city"),
                new KeyValuePair<String, String>("state", "state"),
                new KeyValuePair<String, String>("territory", "territory"),
                new KeyValuePair<String, String>("zip", "zip"),
                new KeyValuePair<String, String>("phone", "phone"),
                new KeyValuePair<String, String>("fax", "fax"),
                new KeyValuePair<String, String>("source", "source"),
                new KeyValuePair<String, String>("annual_revenue", "annual_revenue"),
                new KeyValuePair<String, String>("employees", "employees"),
                new KeyValuePair<String, String>("industry", "industry"),
                new KeyValuePair<String, String>("years_in_business", "years_in_business"),
                new KeyValuePair<String, String>("comments", "comments"),
                new KeyValuePair<String, String>("notes", "notes"),
                new KeyValuePair<String, String>("score", "score"),
                new KeyValuePair<String, String>("grade", "grade"),
                new KeyValuePair<String, String>("recent_interaction", "recent_interaction"),
                new KeyValuePair<String, String>("crm_lead_fid", "crm_lead_fid"),
                new KeyValuePair<String, String>("crm_contact_fid", "crm_contact_fid"),
                new KeyValuePair<String, String>("crm_owner_fid", "crm_owner_fid"),
                new KeyValuePair<String, String>("crm_account_fid", "crm_account_fid"),
                new KeyValuePair<String, String>("crm_url", "crm_url"),
                new KeyValuePair<String, String>("is_do_not_email", "is_do_not_email"),
                new KeyValuePair<String, String>("is_do_not_call", "is_do_not_call"),
                new KeyValuePair<String, String>("opted_out", "opted_out"),
                new KeyValuePair<String, String>("is_reviewed", "is_reviewed"),
                new KeyValuePair<String, String>("is_starred", "is_starred"),
            };
        }
    }
}
