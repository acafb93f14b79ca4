// Example site: turns a posted form into form data mapped to the provider, as the host's form handling does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EPiServer.XForms.Util;

namespace Example
{
    public class FormPage : System.Web.UI.Page
    {
        /// <summary>
        /// Posted field names. The SaveObject path turns each double underscore into one, so
        /// first__name becomes first_name. The XML path uses them unchanged as element names.
        /// </summary>
        private static readonly string[] Fields = { "email", "first__name", "last__name", "favourite__colour" };

        protected string Message { get; private set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A GET only renders the page and leaves Message null.
            if (Request.HttpMethod != "POST")
            {
                return;
            }
            var provider = Global.Provider;
            // Only a posted "post" value of exactly "object" takes the SaveObject path. A missing
            // or different value falls through to the XML path below.
            if (Request.Form["post"] == "object")
            {
                // The host's newer form handling: field names as the API knows them.
                var attributes = Fields.ToDictionary(f => f.Replace("__", "_"), f => Request.Form[f]);
                var id = provider.SaveObject(attributes, "Prospect");
                // The id that SaveObject returns becomes the tracking cookie's value. A null id
                // gives an empty string through Convert.ToString.
                provider.UpsertTrackingCookie(Convert.ToString(id));
                Message = "Saved through SaveObject, prospect id " + id + ".";
                return;
            }
            var data = new XmlDocument();
            // Builds one instance element with a child per entry of Fields, in that order.
            var instance = data.AppendChild(data.CreateElement("instance"));
            foreach (var field in Fields)
            {
                instance.AppendChild(data.CreateElement(field)).InnerText = Request.Form[field] ?? string.Empty;
            }
            try
            {
                // The mapping joins the provider's Name with "/Prospect", so a provider whose Name
                // is X gives "X/Prospect".
                provider.ProcessXFormData(this, new XFormDataEventArgs(new XFormData { Data = data, MarketingAutomationMapping = provider.Name + "/Prospect" }));
                Message = "The form was sent.";
            }
            catch (ArgumentException ex)
            {
                // Only an ArgumentException becomes a message on the page. Any other exception
                // from ProcessXFormData propagates.
                Message = ex.Message;
            }
        }
    }
}
