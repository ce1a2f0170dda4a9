using System.Collections.Generic;
using System.IO;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvt.XmlPackageProcessor;

namespace Tvsu.Engine
{
    /// <summary>
    /// The updates whose descriptors the last search copied into the session folder
    /// (sessionSE/Repository), one folder an update named by its id, holding (id).xml.
    /// </summary>
    public class SecondaryDataBase
    {
        private static readonly SecondaryDataBase instance = new SecondaryDataBase();

        public static SecondaryDataBase Instance { get { return instance; } }

        /// <summary>Fills the updates by package id, and the descriptor file of each.</summary>
        public void GetDataBase(ref Dictionary<string, Update> updatePkgDic, ref Dictionary<Update, string> updateFilePathDic)
        {
            string session = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE", "Repository");
            if (!Directory.Exists(session))
            {
                return;
            }
            foreach (string folder in Directory.GetDirectories(session))
            {
                string descriptor = Path.Combine(folder, Path.GetFileName(folder) + ".xml");
                if (File.Exists(descriptor))
                {
                    Update update = new Update(Package.Load(descriptor)) { LocalPath = folder };
                    updatePkgDic[update.Id] = update;
                    updateFilePathDic[update] = descriptor;
                }
            }
        }
    }
}
