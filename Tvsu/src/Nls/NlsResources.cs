/*
 * Loads the program's texts once, on the first use of Instance, from the embedded Strings.txt
 * resource into an NlsStrings dictionary that callers read through TranslatedStrings.
 * ActiveLanguage reports English whatever the file holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Tvt.XmlPackageProcessor;

namespace Tvsu.Nls
{
    /// <summary>The program's texts in the active language (English here), from Strings.txt in the assembly.</summary>
    public class NlsResources
    {
        private static NlsResources instance;

        private NlsResources()
        {
            TranslatedStrings = new NlsStrings();
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Tvsu.Nls.Strings.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first '=' splits the line, so a value may contain more of them:
                    // "Title = A = B" gives key "Title" and value "A = B". A line with no '=', or
                    // one that starts with it, is skipped.
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        // Dictionary.Add throws on a key that appears twice in the file.
                        TranslatedStrings.Add(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                    }
                }
            }
        }

        public static NlsResources Instance
        {
            get { return instance ?? (instance = new NlsResources()); }
        }

        public NlsStrings TranslatedStrings { get; private set; }

        public Language ActiveLanguage
        {
            get { return Language.EN; }
        }
    }

    /// <summary>Texts by key.</summary>
    public class NlsStrings : Dictionary<string, string>
    {
        public string GetString(string key)
        {
            // The indexer throws KeyNotFoundException for a key the file lacks.
            return this[key];
        }
    }
}
