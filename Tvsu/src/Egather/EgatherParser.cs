using System.Xml;

namespace Tvsu.Egather
{
    /// <summary>
    /// The inventory that IA.exe writes: &lt;Inventory&gt; with MTM (machine type and model), OS and
    /// Language elements.
    /// </summary>
    public class EgatherParser
    {
        public EgatherParser(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            MTM = Text(doc, "MTM");
            OS = Text(doc, "OS");
            Language = Text(doc, "Language");
        }

        public string MTM { get; private set; }

        public string OS { get; private set; }

        public string Language { get; private set; }

        private static string Text(XmlDocument doc, string name)
        {
            XmlElement element = doc.DocumentElement[name];
            return element == null ? "" : element.InnerText.Trim();
        }
    }
}
