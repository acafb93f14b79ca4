/*
 * Wraps a remote marketing-automation REST API that answers in XML. Login posts the credentials
 * and keeps the returned API key and version on the instance. Each later query or save builds a
 * URL from apiUrlBase, adds user_key and api_key, sends it through GetResponseObject, and branches
 * on the stat attribute of the rsp element. On "ok" a ProcessSuccessfulResult helper turns the XML
 * into name/value lists, ProspectData items or an id. On failure LogErrors logs and throws
 * ApplicationException; each public method's catch calls LogErrors again, so the message is logged
 * more than once before the exception leaves the method. The apiUrl field is shared and rewritten
 * by every call, and Login must have set APIKey before the other methods will send anything.
 */
using EPiServer.MarketingAutomation.Connectors.Contracts.DataClasses;
using EPiServer.MarketingAutomation.Connectors.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace EPiServer.MarketingAutomation.Connectors.Pardot
{
    /// <summary>
    /// Keeps credentials, the session key and the API version between calls, so one instance is
    /// meant to be logged in once and then reused for queries and saves.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PardotService : IPardotService
    {
        /// <summary>
        /// Stays null until Log first creates it, unless the internal constructor has already set
        /// an injected logger.
        /// </summary>
        private ILog _log;

        public string UserName { get; set; }

        public string Password { get; set; }

        public string UserKey { get; set; }

        /// <summary>
        /// Set by Login from the response's version element, or to "3" when that element is missing
        /// or blank; each query method also falls back to "3" if it is still blank.
        /// </summary>
        private string APIVersion { get; set; }

        /// <summary>
        /// Session key from the last successful Login; while it is blank, every query and save
        /// method logs and returns its empty or null result without sending a request.
        /// </summary>
        private string APIKey { get; set; }

        private ILog Log
        {
            get
            {
                // Creates the logger only on first use, so a logger already placed in _log by the
                // internal constructor is kept.
                return this._log ?? (this._log = LogManager.GetLogger(typeof(PardotService)));
            }
        }

        /// <summary>
        /// Filled as resource, version and action path; for example "prospect", "3" and "do/read/"
        /// form the read path, and GetProspect then appends the email or id segment.
        /// The address comes from the appSetting MarketingAutomation.ApiUrlBase when the program sets it.
        /// </summary>
        private string apiUrlBase = System.Configuration.ConfigurationManager.AppSettings["MarketingAutomation.ApiUrlBase"] ?? "https://pi.pardot.com/api/{0}/version/{1}/{2}";
        /// <summary>
        /// Holds the URL of the request being built; Login and every query overwrite it, which is
        /// why SaveProspect copies it before calling Login.
        /// </summary>
        private string apiUrl = string.Empty;
        private string UserAgent = "EPiServer Pardot Provider";

        public PardotService() { }

        /// <summary>
        /// Logs in at once, so an ApplicationException raised by Login leaves the constructor.
        /// </summary>
        public PardotService(string username, string password, string userKey)
        {
            Login(username, password, userKey);
        }

        /// <summary>
        /// Stores the credentials and logger without calling Login, so APIKey stays blank and the
        /// query methods return early until Login is called.
        /// </summary>
        internal PardotService(string username, string password, string userkey, ILog logMock)
        {
            this._log = logMock;
            UserName = username;
            Password = password;
            UserKey = userkey;
        }

        /// <summary>
        /// Posts the form-encoded email, password and user key to the login resource; on "ok" it
        /// stores the api_key and version, and a blank key, a "fail" with an error code, any other
        /// status, or an HTTP 401 raise ApplicationException through LogErrors.
        /// </summary>
        public void Login(string username, string password, string userkey)
        {
            UserName = username;
            Password = password;
            UserKey = userkey;
            // Uses version "3" with an empty action path, because APIVersion is only known after
            // this response.
            apiUrl = string.Format(apiUrlBase, "login", "3", "");
            try
            {
                // Each credential is URL-encoded because all three travel in the form body, joined
                // with "&".
                string result = GetResponseObject(apiUrl, "POST", "email=" + HttpUtility.UrlEncode(username) + "&password=" + HttpUtility.UrlEncode(password) + "&user_key=" + HttpUtility.UrlEncode(userkey));

                XDocument xdoc = XDocument.Parse(result);

                string status = GetStatus(xdoc);

                if (!string.IsNullOrWhiteSpace(status) && status == "ok")
                {
                    // APIKey is assigned before it is checked, so a blank key is still stored when
                    // the error below is raised.
                    var apiKey = xdoc.Descendants("api_key").FirstOrDefault().Value;
                    APIKey = apiKey;
                    // The version element is optional; when it is missing or blank the API version
                    // falls back to "3".
                    string version = xdoc.Descendants("version").FirstOrDefault() != null ? xdoc.Descendants("version").FirstOrDefault().Value : string.Empty;
                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        APIVersion = version;
                    }
                    else
                    {
                        APIVersion = "3";
                    }
                    // Raising here happens after APIKey and APIVersion are already set on the
                    // instance.
                    if (string.IsNullOrWhiteSpace(apiKey))
                    {
                        LogErrors("Could not connect to Pardot. The credentials entered are incorrect.");
                    }
                }
                else if (status == "fail")
                {
                    // A "fail" whose error code is empty logs nothing, so Login then returns
                    // normally and APIKey keeps its earlier value.
                    string errorCode = GetErrorCode(xdoc);
                    if (!string.IsNullOrEmpty(errorCode))
                    {
                        LogErrors("Could not connect to Pardot. The credentials entered are incorrect. " +
                            "Status message returned by Pardot: " + status +
                            "Error Code is: " + errorCode);
                    }
                }
                else
                {
                    // Reached for any other status, including an empty one.
                    LogErrors("Could not connect to Pardot. The credentials entered are incorrect. Status message returned by Pardot: " + status);
                }
            }
            catch (WebException webEx)
            {
                // GetResponseObject handles WebExceptions thrown while getting the response, so
                // the ones caught here come from opening or writing the request stream, such as a
                // failed connection.
                HttpWebResponse response = webEx.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Only a 401 raises an exception; any other web error is logged and Login
                    // returns with APIKey unchanged.
                    LogErrors("Could not connect to Pardot. (Error 401 - Unauthorized)");
                }
                else
                {
                    Log.ErrorFormat("Could not connect to Pardot: " + webEx.Message);
                }
            }
        }

        public void Logout()
        {
        }

        /// <summary>
        /// Combines the fixed standard field names with the account's custom field names and sorts
        /// the result by key; for example a custom field "zz_rating" ends up after "zip". AddRange
        /// does not remove duplicates, so a custom field named like a standard one appears twice.
        /// When not logged in, GetCustomFields returns an empty list and only the standard fields
        /// come back.
        /// </summary>
        public List<KeyValuePair<string, string>> GetProspectDefinition()
        {
            //Get CustomFields
            List<KeyValuePair<string, string>> lstCustomFields = GetCustomFields();
            //Get Prospect properties
            List<KeyValuePair<string, string>> lstProspectProperties = GetProspectProperties();
            //Merge Custom Fields with default
            if (lstCustomFields != null && lstCustomFields.Any())
            {
                lstProspectProperties.AddRange(lstCustomFields);
            }
            return lstProspectProperties.OrderBy(x => x.Key).ToList();
        }

        /// <summary>
        /// Requests every custom field in one query and returns their names sorted; returns an
        /// empty list when not logged in, when the body is empty, or when a "fail" carries no error
        /// code, and throws ApplicationException for other failures.
        /// </summary>
        public List<KeyValuePair<string, string>> GetCustomFields()
        {
            //Set to empty
            List<KeyValuePair<string, string>> lstCustomFields = new List<KeyValuePair<string, string>>();

            //Check if UserKey and ApiKey is present
            if (string.IsNullOrWhiteSpace(UserKey) || string.IsNullOrWhiteSpace(APIKey))
            {
                Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return lstCustomFields;
            }
            if (string.IsNullOrWhiteSpace(APIVersion))
            {
                //If there is error getting the API, we still need to keep going
                APIVersion = "3";
            }
            // The action path already carries a query string, so the credentials below are added
            // with "&", while the prospect calls add them with "?".
            apiUrl = string.Format(apiUrlBase, "customField", APIVersion, "do/query?id_greater_than=0");

            try
            {
                string result = GetResponseObject(apiUrl + "&user_key=" + UserKey + "&api_key=" + APIKey, "GET", "");

                // An empty body, as GetResponseObject returns for success codes other than 200 and
                // 201, leaves the list empty and raises nothing.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    XDocument xdoc = XDocument.Parse(result);
                    string status = GetStatus(xdoc);
                    string errorMessage = "Pardot: Error while retrieving the custom fields";
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        if (status == "ok")
                        {
                            lstCustomFields = ProcessSuccessfulResultForGetCustomFields(xdoc);
                        }
                        else if (status == "fail")
                        {
                            string errorCode = GetErrorCode(xdoc);
                            if (!string.IsNullOrEmpty(errorCode))
                            {
                                LogErrors(errorMessage + ". ErrorCode: " + errorCode);
                            }
                        }
                        else
                        {
                            LogErrors(errorMessage);
                        }
                    }
                    else
                    {
                        LogErrors(errorMessage);
                    }
                }
            }
            catch (ApplicationException ae)
            {
                // LogErrors throws again here, so the message is logged twice and the exception
                // leaves the method; the return below is reached only when no error was raised.
                LogErrors(ae.Message);
            }

            return lstCustomFields;
        }

        public List<KeyValuePair<string, string>> GetProspect(Dictionary<string, object> lookupCriteria)
        {
            //Set to empty
            List<KeyValuePair<string, string>> lstFields = new List<KeyValuePair<string, string>>();

            //Check if UserKey and ApiKey is present
            if (string.IsNullOrWhiteSpace(UserKey) || string.IsNullOrWhiteSpace(APIKey))
            {
                Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return lstFields;
            }
            if (string.IsNullOrWhiteSpace(APIVersion))
            {
                //If there is error getting the API, we still need to keep going
                APIVersion = "3";
            }
            apiUrl = string.Format(apiUrlBase, "prospect", APIVersion, "do/read/");
            string value = string.Empty;
            string key = string.Empty;
            // The loop stops after the first entry; an empty dictionary leaves key and value
            // empty, so the request path ends in do/read//.
            foreach (KeyValuePair<string, object> kvp in lookupCriteria)
            {
                value = kvp.Value.ToString();
                key = kvp.Key;
                break;
            }
            switch (key)
            {
                case "email":
                    value = "email/" + HttpUtility.UrlEncode(value);
                    break;
                case "id":
                    value = "id/" + value;
                    break;
                default:
                    break;
            }
            apiUrl += value + "/";

            try
            {
                string result = GetResponseObject(apiUrl + "?user_key=" + UserKey + "&api_key=" + APIKey, "GET", "");

                if (!string.IsNullOrWhiteSpace(result))
                {
                    XDocument xdoc = XDocument.Parse(result);
                    string status = GetStatus(xdoc);
                    string errorMessage = "Pardot: Error while retrieving the prospect";
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        if (status == "ok")
                        {
                            // Only the first prospect element in the reply is read.
                            lstFields = ProcessSuccessfulResultForGetProspect(xdoc);
                        }
                        else if (status == "fail")
                        {
                            string errorCode = GetErrorCode(xdoc);
                            if (!string.IsNullOrEmpty(errorCode))
                            {
                                LogErrors(errorMessage + ". ErrorCode: " + errorCode);
                            }
                        }
                        else
                        {
                            LogErrors(errorMessage);
                        }
                    }
                    else
                    {
                        LogErrors(errorMessage);
                    }
                }
            }
            catch (ApplicationException ae)
            {
                LogErrors(ae.Message);
            }

            return lstFields;
        }

        /// <summary>
        /// Lists prospects from a single query request and returns one ProspectData per prospect
        /// element.
        /// </summary>
        public List<ProspectData> GetAllProspects()
        {
            // Starts as null, so callers get null rather than an empty list when not logged in or
            // when a failure raises nothing.
            List<ProspectData> lstProspectData = null;
            //Check if UserKey and ApiKey is present
            if (string.IsNullOrWhiteSpace(UserKey) || string.IsNullOrWhiteSpace(APIKey))
            {
                Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return lstProspectData;
            }
            if (string.IsNullOrWhiteSpace(APIVersion))
            {
                //If there is error getting the API, we still need to keep going
                APIVersion = "3";
            }
            apiUrl = string.Format(apiUrlBase, "prospect", APIVersion, "do/query/");

            try
            {
                string result = GetResponseObject(apiUrl + "?user_key=" + UserKey + "&api_key=" + APIKey, "GET", "");
                if (!string.IsNullOrWhiteSpace(result))
                {
                    XDocument xdoc = XDocument.Parse(result);
                    string status = GetStatus(xdoc);
                    string errorMessage = "Pardot: Error while retrieving the list of prospects";
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        if (status == "ok")
                        {
                            lstProspectData = ProcessSuccessfulResultForGetAllProspects(xdoc);
                        }
                        else if (status == "fail")
                        {
                            string errorCode = GetErrorCode(xdoc);
                            if (!string.IsNullOrEmpty(errorCode))
                            {
                                LogErrors(errorMessage + ". ErrorCode: " + errorCode);
                            }
                        }
                        else
                        {
                            LogErrors(errorMessage);
                        }
                    }
                    else
                    {
                        LogErrors(errorMessage);
                    }
                }
            }
            catch (ApplicationException ae)
            {
                LogErrors(ae.Message);
            }

            return lstProspectData;
        }

        /// <summary>
        /// Creates or updates a prospect keyed by email, optionally also by id, and returns the id
        /// from the reply, or an empty string when nothing was saved without an error. Error code
        /// "3" triggers one retry by email only, and error code "1" triggers one Login followed by
        /// one retry on the same URL.
        /// </summary>
        public string SaveProspect(Dictionary<string, string> fields, long prospectId = 0)
        {
            string prospectIdNew = string.Empty;
            //Check if UserKey and ApiKey is present
            if (string.IsNullOrWhiteSpace(UserKey) || string.IsNullOrWhiteSpace(APIKey))
            {
                Log.ErrorFormat("Pardot: UserKey and ApiKey cannot be empty.");
                return prospectIdNew;
            }
            // A null dictionary only logs and returns empty, while a missing or blank email below
            // throws.
            if (fields == null)
            {
                Log.ErrorFormat("Required field(s) are not provided.");
                return prospectIdNew;
            }
            if (string.IsNullOrWhiteSpace(APIVersion))
            {
                //If there is error getting the API, we still need to keep going
                APIVersion = "3";
            }
            //Read the request and update the response appropriately
            if (prospectId > 0)
            {
                apiUrl = string.Format(apiUrlBase, "prospect", APIVersion, "do/upsert/id/" + prospectId + "/email/");
            }
            else
            {
                apiUrl = string.Format(apiUrlBase, "prospect", APIVersion, "do/upsert/email/");
            }

            string email = string.Empty;
            if (fields.ContainsKey("email"))
            {
                email = fields["email"];
            }
            else
            {
                Log.ErrorFormat("Required field \"email\" is not supplied.");
                // Thrown before the try block, so this error is logged once and then leaves the
                // method.
                throw new ApplicationException("Required field \"email\" is not supplied.");
            }
            if (string.IsNullOrWhiteSpace(email))
            {
                Log.ErrorFormat("Required field \"email\" is not supplied.");
                throw new ApplicationException("Required field \"email\" is not supplied.");
            }
            // The email is URL-encoded because it becomes a path segment.
            apiUrl = apiUrl + HttpUtility.UrlEncode(email);
            var messagebody = "";
            var fieldData = "";
            var data = "";
            // The credentials always start the body; fieldData is kept separate so the code-1
            // retry can rebuild the credentials and reuse the same field pairs.
            data += "user_key=" + UserKey + "&api_key=" + APIKey;
            //Read from field list from the parameters and form the serialized data separated by &
            foreach (KeyValuePair<string, string> field in fields)
            {
                if (!string.IsNullOrWhiteSpace(field.Key) && field.Value != null && field.Key != "email" && field.Key != "id")
                {
                    // Only the value is URL-encoded; the key is written as given.
                    fieldData += "&" + field.Key + "=" + HttpUtility.UrlEncode(field.Value);
                }
            }
            messagebody = messagebody + data + fieldData;

            try
            {
                string result = GetResponseObject(apiUrl, "POST", messagebody);
                if (!string.IsNullOrWhiteSpace(result))
                {
                    XDocument xdoc = XDocument.Parse(result);
                    string status = GetStatus(xdoc);
                    string errorMessage = "Pardot: Error saving a prospect";
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        if (status == "ok")
                        {
                            prospectIdNew = ProcessSuccessfulResultForSaveProspect(xdoc);
                        }
                        else if (status == "fail")
                        {
                            string errorCode = GetErrorCode(xdoc);
                            // A "fail" with a blank error code raises nothing, and the method
                            // returns an empty id.
                            if (!string.IsNullOrWhiteSpace(errorCode))
                            {
                                if (errorCode == "3")
                                {
                                    //Invalid email or one of the supplied values is out of range for PK. 
                                    //Retry the upsert by email only
                                    apiUrl = string.Format(apiUrlBase, "prospect", APIVersion, "do/upsert/email/") + HttpUtility.UrlEncode(email);
                                    // The retry sends the unchanged body; a failure here is raised
                                    // inside this inner try, caught by both this catch and the
                                    // outer one, and so logged three times before leaving the
                                    // method.
                                    try
                                    {
                                        result = GetResponseObject(apiUrl, "POST", messagebody);
                                        if (!string.IsNullOrWhiteSpace(result))
                                        {
                                            xdoc = XDocument.Parse(result);
                                            status = GetStatus(xdoc);
                                            if (!string.IsNullOrWhiteSpace(status))
                                            {
                                                if (status == "ok")
                                                {
                                                    prospectIdNew = ProcessSuccessfulResultForSaveProspect(xdoc);
                                                }
                                                else if (status == "fail")
                                                {
                                                    errorCode = GetErrorCode(xdoc);
                                                    LogErrors(errorMessage + ". ErrorCode: " + errorCode);
                                                }
                                            }
                                        }
                                    }
                                    catch (ApplicationException ae)
                                    {
                                        LogErrors(ae.Message);
                                    }
                                }
                                else if (errorCode == "1")
                                {
                                    // This means user key is not correct 
                                    // or api key is not correct 
                                    // or API user doesn't have permissions.
                                    var apiUrlTemp = apiUrl;//Save the REST URL as login will wipe it out

                                    // Reuses the stored credentials; if this Login raises, the
                                    // outer catch logs it again and rethrows.
                                    Login(UserName, Password, UserKey);

                                    // Rebuilt so the retry carries the APIKey that Login just
                                    // stored.
                                    data = "user_key=" + UserKey + "&api_key=" + APIKey;

                                    messagebody = data + fieldData;

                                    //Try again
                                    try
                                    {
                                        // Only one retry is made, so a second code-1 failure
                                        // raises instead of logging in again.
                                        result = GetResponseObject(apiUrlTemp, "POST", messagebody);
                                        if (!string.IsNullOrWhiteSpace(result))
                                        {
                                            xdoc = XDocument.Parse(result);
                                            status = GetStatus(xdoc);
                                            if (!string.IsNullOrWhiteSpace(status))
                                            {
                                                if (status == "ok")
                                                {
                                                    prospectIdNew = ProcessSuccessfulResultForSaveProspect(xdoc);
                                                }
                                                else if (status == "fail")
                                                {
                                                    errorCode = GetErrorCode(xdoc);
                                                    LogErrors(errorMessage + ". ErrorCode: " + errorCode);
                                                }
                                            }
                                        }
                                    }
                                    catch (ApplicationException ae)
                                    {
                                        LogErrors(ae.Message);
                                    }
                                }
                                else
                                {
                                    // Every other error code raises at once, without a retry.
                                    LogErrors(errorMessage + ". ErrorCode: " + errorCode);
                                }
                            }
                        }
                        else
                        {
                            LogErrors(errorMessage);
                        }
                    }
                    else
                    {
                        LogErrors(errorMessage);
                    }
                }
            }
            catch (ApplicationException ae)
            {
                LogErrors(ae.Message);
            }

            return prospectIdNew;
        }

        /// <summary>
        /// Sends the request and returns the response body for status 200 or 201, the error body
        /// when the server answers with an error, and an empty string for other success codes or
        /// when no response arrives.
        /// Callers parse whatever comes back and branch on its stat attribute.
        /// </summary>
        private string GetResponseObject(string apiurl, string method, string messagebody = "")
        {
            string xmlstr = string.Empty;
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(apiurl);
            // Upper-casing lets callers pass "post" or "get"; GET and DELETE send no body, while
            // PUT and POST write messagebody.
            request.Method = method.ToUpper();
            request.UserAgent = UserAgent;
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";

            switch (request.Method)
            {
                case "GET":
                case "DELETE":
                    break;
                case "PUT":
                case "POST":
                    using (var stream = request.GetRequestStream())
                    {
                        // Encoded as UTF-8 to match the charset declared in the content type.
                        var data = Encoding.UTF8.GetBytes(messagebody);
                        stream.Write(data, 0, data.Length);
                    }
                    break;
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 and 201 are read; a 204, for example, leaves xmlstr empty, and the
                    // callers then treat the call as returning nothing.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.OK:
                        case HttpStatusCode.Created:
                            try
                            {
                                var sr = new System.IO.StreamReader(response.GetResponseStream());
                                xmlstr = sr.ReadToEnd();
                                sr.Close();
                            }
                            catch (WebException wex)
                            {
                                this.Log.ErrorFormat(string.Format("Error Reading response content: {0}", wex.Message));
                                return xmlstr;
                            }
                            break;
                    }
                }
            }
            catch (WebException exception)
            {
                // The error body is returned as the result, so a server error reaches the caller
                // as XML to parse rather than as an exception. A timeout or an unreachable host
                // brings no response, so its message is logged and the result stays empty.
                using (var errorResponse = exception.Response)
                {
                    if (errorResponse == null)
                    {
                        this.Log.ErrorFormat("Error getting response: {0}", exception.Message);
                        return xmlstr;
                    }
                    var httpResponse = (HttpWebResponse)errorResponse;
                    this.Log.ErrorFormat("Error code: {0}", httpResponse.StatusCode);
                    using (System.IO.Stream stream = errorResponse.GetResponseStream())
                    {
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            var error = reader.ReadToEnd();
                            this.Log.ErrorFormat(error);
                            xmlstr = error;
                        }
                    }
                }
            }

            return xmlstr;
        }

        /// <summary>
        /// Returns the fixed standard prospect field names, each used as both key and value, sorted
        /// by key.
        /// </summary>
        private List<KeyValuePair<string, string>> GetProspectProperties()
        {
            List<KeyValuePair<string, string>> lstFields =
                        new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string,string>("email","email"),
                        new KeyValuePair<string,string>("id","id"),
                        new KeyValuePair<string,string>("campaign_id","campaign_id"),
                        new KeyValuePair<string,string>("salutation","salutation"),
                        new KeyValuePair<string,string>("first_name","first_name"),
                        new KeyValuePair<string,string>("last_name","last_name"),
                        new KeyValuePair<string,string>("password","password"),
                        new KeyValuePair<string,string>("company","company"),
                        new KeyValuePair<string,string>("prospect_account_id","prospect_account_id"),
                        new KeyValuePair<string,string>("website","website"),
                        new KeyValuePair<string,string>("job_title","job_title"),
                        new KeyValuePair<string,string>("department","department"),
                        new KeyValuePair<string,string>("country","country"),
                        new KeyValuePair<string,string>("address_one","address_one"),
                        new KeyValuePair<string,string>("address_two","address_two"),
                        new KeyValuePair<string,string>("city","city"),
                        new KeyValuePair<string,string>("state","state"),
                        new KeyValuePair<string,string>("territory","territory"),
                        new KeyValuePair<string,string>("zip","zip"),
                        new KeyValuePair<string,string>("phone","phone"),
                        new KeyValuePair<string,string>("fax","fax"),
                        new KeyValuePair<string,string>("source","source"),
                        new KeyValuePair<string,string>("annual_revenue","annual_revenue"),
                        new KeyValuePair<string,string>("employees","employees"),
                        new KeyValuePair<string,string>("industry","industry"),
                        new KeyValuePair<string,string>("years_in_business","years_in_business"),
                        new KeyValuePair<string,string>("comments","comments"),
                        new KeyValuePair<string,string>("notes","notes"),
                        new KeyValuePair<string,string>("score","score"),
                        new KeyValuePair<string,string>("grade","grade"),
                        new KeyValuePair<string,string>("recent_interaction","recent_interaction"),
                        new KeyValuePair<string,string>("crm_lead_fid","crm_lead_fid"),
                        new KeyValuePair<string,string>("crm_contact_fid","crm_contact_fid"),
                        new KeyValuePair<string,string>("crm_owner_fid","crm_owner_fid"),
                        new KeyValuePair<string,string>("crm_account_fid","crm_account_fid"),
                        new KeyValuePair<string,string>("crm_url","crm_url"),
                        new KeyValuePair<string,string>("is_do_not_email","is_do_not_email"),
                        new KeyValuePair<string,string>("is_do_not_call","is_do_not_call"),
                        new KeyValuePair<string,string>("opted_out","opted_out"),
                        new KeyValuePair<string,string>("is_reviewed","is_reviewed"),
                        new KeyValuePair<string,string>("is_starred","is_starred"),
                     };
            return lstFields.OrderBy(x => x.Key).ToList();
        }

        /// <summary>
        /// Returns the stat attribute of the first rsp element, which the callers compare with "ok"
        /// and "fail".
        /// </summary>
        private string GetStatus(XDocument xdoc)
        {
            return xdoc.Descendants("rsp").FirstOrDefault().Attribute("stat").Value;
        }

        /// <summary>
        /// Returns the code attribute of the first err element under the first rsp element;
        /// SaveProspect branches on the values "1" and "3".
        /// </summary>
        private string GetErrorCode(XDocument xdoc)
        {
            return xdoc.Descendants("rsp").FirstOrDefault().Elements("err").FirstOrDefault().Attribute("code").Value;
        }

        private string ProcessSuccessfulResultForSaveProspect(XDocument response)
        {
            // Takes the first id element found under any prospect element in the reply.
            string prospectId = response.Descendants("prospect").Elements("id").FirstOrDefault().Value;
            string msg = string.Format("Prospect successfully created with Id: {0}", prospectId);
            this.Log.InfoFormat(msg);
            return prospectId;
        }

        private List<KeyValuePair<string, string>> ProcessSuccessfulResultForGetProspect(XDocument response)
        {
            XElement xe = response.Descendants("prospect").FirstOrDefault();
            // Each child element becomes a name/value pair in document order; nested elements
            // contribute their concatenated text as the value.
            return xe.Elements().Select(v => new KeyValuePair<string, string>(v.Name.ToString(), v.Value)).ToList();
        }

        private List<ProspectData> ProcessSuccessfulResultForGetAllProspects(XDocument response)
        {
            List<ProspectData> lstprospects = new List<ProspectData>();
            IEnumerable<XElement> prospects = response.Descendants("prospect");
            foreach (XElement prospect in prospects)
            {
                List<KeyValuePair<string, string>> fields = prospect.Elements().Select
                    (v => new KeyValuePair<string, string>(v.Name.ToString(), v.Value)).ToList();
                // A prospect without an email or id element yields the default pair, whose Value
                // is null, so Email or Id is null.
                string email = fields.Where(x => x.Key == "email").FirstOrDefault().Value;
                string id = fields.Where(x => x.Key == "id").FirstOrDefault().Value;
                lstprospects.Add(new ProspectData { Email = email, Id = id, Properties = fields });
            }
            return lstprospects;
        }
        private List<KeyValuePair<string, string>> ProcessSuccessfulResultForGetCustomFields(XDocument response)
        {
            List<KeyValuePair<string, string>> lstFields = new List<KeyValuePair<string, string>>();
            IEnumerable<XElement> customFields = response.Descendants("customField");
            foreach (XElement customField in customFields)
            {
                // Each field's name is used as both key and value, and the list is sorted by name.
                string customFieldName = customField.Element("name").Value;
                lstFields.Add(new KeyValuePair<string, string>(customFieldName, customFieldName));
            }
            return lstFields.OrderBy(x => x.Key).ToList();
        }

        /// <summary>
        /// Always throws after logging, so nothing after a LogErrors call in the same block runs,
        /// and a caller's catch that calls it again logs the message a second time.
        /// </summary>
        private void LogErrors(string errorMessage)
        {
            Log.ErrorFormat(errorMessage);
            throw new ApplicationException(errorMessage);
        }
    }
}
