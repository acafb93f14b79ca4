// Stand-in for the host framework's localization service, written from its callers here.
// It reads the XML language files in the "lang" folder under the application's base directory.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EPiServer.Framework.Localization
{
    public class LocalizationService
    {
        private static LocalizationService _current;

        public static LocalizationService Current
        {
            get { return _current ?? (_current = new LocalizationService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"))); }
            set { _current = value; }
        }

        private readonly XElement[] _languages;

        public LocalizationService(string folder)
        {
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml") : new string[0];
            _languages = files.SelectMany(f => XDocument.Load(f).Root.Elements("language"))
                .Where(l => (string)l.Attribute("id") == "en").ToArray();
        }

        /// <summary>Returns the text at the key's element path, such as /EPiServer/pardot/providername.</summary>
        public string GetString(string key)
        {
            foreach (var language in _languages)
            {
                XElement element = language;
                foreach (var name in key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    element = element == null ? null : element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
                }
                if (element != null)
                {
                    return element.Value;
                }
            }
            return "[Missing text '" + key + "']";
        }
    }
}
