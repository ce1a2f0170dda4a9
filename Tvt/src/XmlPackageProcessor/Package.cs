/*
 * Reads an update package descriptor XML into a Package. Root attributes give the id, name,
 * version and hide. Child elements give the titles by language, the enum-typed severity, reboot,
 * type, brand and priority with defaults, the install command lines, the compatible systems, two
 * rule trees and the file lists. All parsing happens in Load. ReadRules recurses through And, Or
 * and Not to build nested LogicalEnclosure objects and keeps any other element as a MethodRule
 * holding its raw XmlElement. GetTitle then picks a title, falling back by language.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tvt.XmlPackageProcessor
{
    /// <summary>
    /// An update package as its descriptor XML gives it (see Load).
    /// </summary>
    public class Package
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public bool Hide { get; set; }

        /// <summary>The titles by language; the one without a lang attribute is stored under EN.</summary>
        public Dictionary<Language, string> Titles { get; } = new Dictionary<Language, string>();

        public Severity Severity { get; set; }
        public Reboot Reboot { get; set; }
        public PackageTypeElement PackageType { get; set; }
        public BrandElement Brand { get; set; }
        /// <summary>
        /// The property defaults to Middle, but Load always overwrites it with the parsed value or
        /// the same fallback.
        /// </summary>
        public PackagePriority Priority { get; set; } = PackagePriority.Middle;
        public Install Install { get; set; }

        /// <summary>The systems the package is for; empty means every system.</summary>
        public List<SystemCompatibility> SystemCompatibility { get; } = new List<SystemCompatibility>();

        /// <summary>Rules that must hold for the package to apply.</summary>
        public RuleList Dependencies { get; } = new RuleList();

        /// <summary>Rules that hold once the package is installed.</summary>
        public RuleList DetectInstall { get; } = new RuleList();

        /// <summary>The files of each list: installer, readme, license, external.</summary>
        public Dictionary<FileListType, List<PackageFile>> Files { get; } = new Dictionary<FileListType, List<PackageFile>>();

        /// <summary>The title in the language asked for, else the default one.</summary>
        public string GetTitle(Language language)
        {
            string title;
            // The fallback order is the language asked for, then EN, then Name. For example, with
            // only an EN title, a request for any other language returns the EN text.
            return Titles.TryGetValue(language, out title) || Titles.TryGetValue(Language.EN, out title) ? title : Name;
        }

        /// <summary>Reads a package descriptor file.</summary>
        public static Package Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver keeps the document from loading external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            Package package = new Package();
            package.Id = root.GetAttribute("id");
            package.Name = root.GetAttribute("name");
            package.Version = root.GetAttribute("version");
            package.Hide = string.Compare(root.GetAttribute("hide"), "true", true) == 0;
            // GetElementsByTagName searches all descendants, so a Title at any depth counts. A
            // later Title with the same language replaces an earlier one, and an unknown lang
            // makes Enum.Parse throw.
            foreach (XmlElement title in root.GetElementsByTagName("Title"))
            {
                string lang = title.GetAttribute("lang");
                package.Titles[lang == "" ? Language.EN : Parse<Language>(lang)] = title.InnerText.Trim();
            }
            package.Severity = new Severity { Type = Parse<SeverityType>(TypeOf(root, "Severity", "Default")) };
            package.Reboot = new Reboot { Type = Parse<RebootType>(TypeOf(root, "Reboot", "Default")) };
            package.PackageType = new PackageTypeElement { Type = Parse<PackageType>(TypeOf(root, "PackageType", "Others")) };
            package.Brand = new BrandElement { Type = Parse<Brand>(TypeOf(root, "Brand", "All")) };
            package.Priority = Parse<PackagePriority>(TypeOf(root, "Priority", "Middle"));
            // The indexer returns only the first direct child named Install; without one, Install
            // stays null.
            XmlElement install = root["Install"];
            if (install != null)
            {
                List<Cmdline> lines = new List<Cmdline>();
                // Command lines are gathered from any depth under Install, in document order.
                foreach (XmlElement line in install.GetElementsByTagName("Cmdline"))
                {
                    lines.Add(new Cmdline { Commad = line.InnerText.Trim() });
                }
                // A missing rc means only return code 0 is success. A missing type attribute gives
                // "", which Parse rejects with an exception.
                string rc = install.GetAttribute("rc");
                package.Install = new Install { Type = Parse<InstallType>(install.GetAttribute("type")), ReturnCodes = rc == "" ? "0" : rc, Cmdline = lines.ToArray() };
            }
            // As with Title, System elements are matched at any depth; missing mtm or os become
            // empty strings.
            foreach (XmlElement system in root.GetElementsByTagName("System"))
            {
                package.SystemCompatibility.Add(new SystemCompatibility { Mtm = system.GetAttribute("mtm"), Os = system.GetAttribute("os") });
            }
            ReadRules(root["Dependencies"], package.Dependencies);
            ReadRules(root["DetectInstall"], package.DetectInstall);
            // Every FileListType value gets an entry, an empty list when Files or that child is
            // absent. The child's name must equal the enum name exactly, case included.
            foreach (FileListType list in Enum.GetValues(typeof(FileListType)))
            {
                List<PackageFile> files = new List<PackageFile>();
                XmlElement listElement = root["Files"] == null ? null : root["Files"][list.ToString()];
                if (listElement != null)
                {
                    foreach (XmlElement f in listElement.GetElementsByTagName("File"))
                    {
                        // Missing name or crc attributes become empty strings.
                        files.Add(new PackageFile { Name = f.GetAttribute("name"), CRC = f.GetAttribute("crc") });
                    }
                }
                package.Files[list] = files;
            }
            return package;
        }

        /// <summary>
        /// An absent element or an empty type attribute gives the fallback. For example, a package
        /// without a Brand element gets "All".
        /// </summary>
        private static string TypeOf(XmlElement root, string name, string fallback)
        {
            XmlElement element = root[name];
            return element == null || element.GetAttribute("type") == "" ? fallback : element.GetAttribute("type");
        }

        private static T Parse<T>(string text)
        {
            // Matching is case-insensitive. Enum.Parse throws ArgumentException for an unknown
            // name and also accepts numeric strings.
            return (T)Enum.Parse(typeof(T), text, true);
        }

        private static void ReadRules(XmlElement parent, RuleList rules)
        {
            if (parent == null)
            {
                return;
            }
            // ChildNodes gives only direct children, which keeps the nesting. Text, comment and
            // other non-element nodes are skipped.
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                // Names are compared case-sensitively. An And, Or or Not element's children go
                // into its own RuleList through recursion, so the nesting has no fixed depth.
                if (element.Name == "And" || element.Name == "Or" || element.Name == "Not")
                {
                    LogicalEnclosure logical = new LogicalEnclosure(element.Name);
                    ReadRules(element, logical.Rules);
                    rules.Add(logical);
                }
                else
                {
                    // Any other element, whatever its name, is kept whole with its attributes and
                    // children.
                    rules.Add(new MethodRule(element));
                }
            }
        }
    }

    public class Severity
    {
        public SeverityType Type { get; set; }
    }

    public class Reboot
    {
        public RebootType Type { get; set; }
    }

    public class PackageTypeElement
    {
        public PackageType Type { get; set; }
    }

    public class BrandElement
    {
        public Brand Type { get; set; }
    }

    /// <summary>How the package installs: its type, the return codes that mean success, and its command lines.</summary>
    public class Install
    {
        public InstallType Type { get; set; }

        /// <summary>Comma-separated return codes that mean success.</summary>
        public string ReturnCodes { get; set; }

        public Cmdline[] Cmdline { get; set; }

        /// <summary>The first command line, or null.</summary>
        public string InstallCommand
        {
            // Only the first Cmdline counts here; the others stay available in the Cmdline array.
            get { return Cmdline != null && Cmdline.Length > 0 ? Cmdline[0].Commad : null; }
        }
    }

    public class Cmdline
    {
        public string Commad { get; set; }
    }

    public class SystemCompatibility
    {
        public string Mtm { get; set; }
        public string Os { get; set; }
    }

    public class PackageFile
    {
        public string Name { get; set; }

        /// <summary>CRC-32 of the file as 8 hex digits.</summary>
        public string CRC { get; set; }
    }

    /// <summary>A device that an Ioctl rule asks the probe for.</summary>
    public class DeviceElement
    {
        public DeviceType Type { get; set; }
        public int Index { get; set; }
        public string Parameter { get; set; }
    }

    /// <summary>And, Or or Not over the rules it holds.</summary>
    public class LogicalEnclosure : IRule, ILogicalEnclosure
    {
        public LogicalEnclosure(string elementName)
        {
            ElementName = elementName;
            Rules = new RuleList();
        }

        public string ElementName { get; private set; }

        public RuleType RuleType { get { return RuleType.LogicalEnclosure; } }

        public RuleList Rules { get; set; }
    }

    /// <summary>A detection method, named after its evaluator, with its element's attributes and children.</summary>
    public class MethodRule : IRule
    {
        public MethodRule(XmlElement element)
        {
            Element = element;
        }

        public XmlElement Element { get; private set; }

        /// <summary>
        /// Element.Name is the qualified name, so a prefix, if present, is part of it.
        /// </summary>
        public string ElementName { get { return Element.Name; } }

        public RuleType RuleType { get { return RuleType.Method; } }
    }
}
