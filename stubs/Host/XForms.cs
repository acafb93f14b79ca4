// Stand-in for the host framework's form types, written from their callers here.
using System;
using System.Xml;

namespace EPiServer.XForms.Util
{
    /// <summary>A posted form: Data holds an "instance" element with one child per field.</summary>
    public class XFormData
    {
        public XmlDocument Data { get; set; }

        /// <summary>The form's mapping to a provider, such as "Pardot/Prospect"; empty when mapped to nothing.</summary>
        public string MarketingAutomationMapping { get; set; }
    }

    public class XFormDataEventArgs : EventArgs
    {
        public XFormDataEventArgs(XFormData formData)
        {
            FormData = formData;
        }

        public XFormData FormData { get; private set; }
    }
}
