using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Tvsu.Coreq;
using Tvt.FileDownloader;
using Tvt.XmlPackageProcessor;

namespace Tvsu.Beans
{
    /// <summary>The state of an update, from found in the repository to installed.</summary>
    public enum UpdateStatus
    {
        PICK_LIST,
        DECLINED,
        DEFERRED,
        INSTALL_PENDING,
        INSTALL_SUCCESSFUL,
        INSTALL_FAILED,
        INSTALL_AFTER_REBOOT,
        DOWNLOAD_FAILED
    }

    /// <summary>Where an update's files come from.</summary>
    public enum RepositoryTypes
    {
        LOCAL,
        UNC,
        PRELOAD
    }

    /// <summary>
    /// A package found in a repository, with its state: status and dates, the repository folder
    /// it comes from (ServerURL), the local folder its files are copied to (LocalPath), and the
    /// updates its Coreq rules matched.
    /// </summary>
    public class Update
    {
        /// <summary>The language that titles are given in.</summary>
        public static Language Language = Language.EN;

        public Update(Package package)
        {
            Package = package;
            Detector = new Detector();
        }

        public Package Package { get; private set; }

        public string Id { get { return Package.Id; } }

        public string Title { get { return Package.GetTitle(Language); } }

        public UpdateStatus Status { get; set; }

        public long InstallDate { get; set; }

        public long DeferredDate { get; set; }

        public string ServerURL { get; set; }

        public string LocalPath { get; set; }

        /// <summary>The repository the package was found in.</summary>
        public string RepositoryLocation { get; set; } = string.Empty;

        public RepositoryTypes RepositoryType { get; set; }

        public Detector Detector { get; set; }

        public Install GetInstallCommands { get { return Package.Install; } }

        public ArrayList GetInstallerFiles() { return Beans(FileListType.Installer); }

        public ArrayList GetReadmeFiles() { return Beans(FileListType.Readme); }

        public ArrayList GetLicenseFiles() { return Beans(FileListType.License); }

        public ArrayList GetExternalFiles() { return Beans(FileListType.External); }

        /// <summary>The descriptor itself, named after the package id.</summary>
        public ArrayList GetXmlDescriptorFile()
        {
            return new ArrayList { Bean(Id + ".xml", null) };
        }

        /// <summary>
        /// The version of the file that the first FileVersion rule of DetectInstall names, as it is
        /// on this machine; empty when there is none.
        /// </summary>
        public string GetDetectVersion()
        {
            foreach (IRule rule in Package.DetectInstall)
            {
                MethodRule method = rule as MethodRule;
                if (method != null && method.ElementName == "FileVersion")
                {
                    string file = Tvsu.Util.PathExpander.getExpandedPath(method.Element.GetAttribute("file"));
                    return File.Exists(file) ? FileVersionInfo.GetVersionInfo(file).FileVersion ?? string.Empty : string.Empty;
                }
            }
            return string.Empty;
        }

        private ArrayList Beans(FileListType list)
        {
            ArrayList beans = new ArrayList();
            foreach (PackageFile file in Package.Files[list])
            {
                beans.Add(Bean(file.Name, file.CRC));
            }
            return beans;
        }

        private FileToDownloadBean Bean(string name, string crc)
        {
            return new FileToDownloadBean
            {
                ServerPath = ServerURL == null ? name : Path.Combine(ServerURL, name),
                LocalPath = LocalPath == null ? name : Path.Combine(LocalPath, name),
                RepositoryLocation = RepositoryLocation,
                CRC = crc
            };
        }

        public override string ToString()
        {
            return Id + " (" + Title + ")";
        }
    }
}
