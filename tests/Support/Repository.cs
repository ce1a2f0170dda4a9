using System.IO;
using Tvsu.Beans;
using Tvt.XmlPackageProcessor;

namespace Tests.Support
{
    /// <summary>Writes packages in the descriptor format of design.md.</summary>
    internal static class Repository
    {
        /// <summary>Writes folder/id/id.xml with the given inner XML and gives its update, found there.</summary>
        public static Update Package(string folder, string id, string inner, string attributes = "")
        {
            string dir = Path.Combine(folder, id);
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, id + ".xml");
            File.WriteAllText(file, "<Package id=\"" + id + "\" name=\"" + id + "\" version=\"1.0.0.0\" " + attributes + "><Title>Title of " + id + "</Title>" + inner + "</Package>");
            return new Update(Tvt.XmlPackageProcessor.Package.Load(file)) { LocalPath = dir, ServerURL = dir };
        }

        /// <summary>Where the search copies packages: sessionSE/Repository.</summary>
        public static string SessionPackages
        {
            get { return Path.Combine(Session, "Repository"); }
        }

        public static string Session
        {
            get { return Path.Combine(global::Tvsu.Environment.EnvironmentManager.GetAppDataFolder(), "sessionSE"); }
        }
    }
}
