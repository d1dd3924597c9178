using System.Collections.Generic;
using System.IO;

namespace AICameraClient.Localization
{
    /// <summary>
    /// The client's texts by id, read from the English string table shipped in this assembly
    /// (Localization/English.txt, one "ID=text" per line). An id with no text gives "NO TEXT".
    /// </summary>
    public class Language
    {
        private const string NoText = "NO TEXT";
        private static readonly Language s_instance = new Language();
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

        private Language()
        {
            using (var stream = typeof(Language).Assembly.GetManifestResourceStream("AICameraClient.Localization.English.txt"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        m_texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                    }
                }
            }
        }

        public static Language GetInstance()
        {
            return s_instance;
        }

        public string GetText(string id)
        {
            return id != null && m_texts.TryGetValue(id, out var text) ? text : NoText;
        }
    }
}
