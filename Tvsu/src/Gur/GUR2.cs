/*
 * Decides whether an update's descriptor applies to this system and whether the update is already
 * installed, by walking the descriptor's rule trees. EvaluateDependencies and
 * EvaluateDetectInstall both run their rules with the process's current folder switched to the
 * update's local folder. Enclosures recurse into their children, and each leaf goes to a detection
 * method. A Coreq leaf also finds its update in the static CandidateUpdates and records it in the
 * update's CoreqUpdates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Tvsu.Beans;
using Tvsu.Egather;
using Tvsu.Util;
using Tvt.XmlPackageProcessor;

namespace Tvsu.Gur
{
    /// <summary>
    /// Judges an update's descriptor: whether it applies (its Dependencies rules and, when asked,
    /// its system compatibility against the inventory) and whether it is installed (its
    /// DetectInstall rules). Rules run in the update's local folder, which %PACKAGEPATH% names.
    /// </summary>
    public class GUR2
    {
        private Update update;

        /// <summary>Every update the current search found; Coreq rules look for theirs here.</summary>
        public static Update[] CandidateUpdates { get; set; }

        /// <summary>
        /// When this is unset, the system check uses EgatherManager.Egather.
        /// </summary>
        public EgatherParser EGatherParser { get; set; }

        public static GUR2 CreateGur(Update update)
        {
            GUR2 gur = new GUR2();
            gur.SetXmlDescriptor(update);
            return gur;
        }

        public void SetXmlDescriptor(Update update)
        {
            this.update = update;
        }

        /// <summary>True when all Dependencies rules hold (and, with checkSystem, the system is listed).</summary>
        public bool EvaluateDependencies(bool checkSystem)
        {
            if (checkSystem && !IsCompatible(EGatherParser ?? EgatherManager.Egather))
            {
                return false;
            }
            // An empty Dependencies list passes, because All over nothing is true.
            return InPackageFolder(() => update.Package.Dependencies.All(Evaluate));
        }

        /// <summary>True when the package has DetectInstall rules and all of them hold.</summary>
        public bool EvaluateDetectInstall()
        {
            // With no DetectInstall rules the update counts as not installed.
            return update.Package.DetectInstall.Count > 0 && InPackageFolder(() => update.Package.DetectInstall.All(Evaluate));
        }

        /// <summary>No SystemCompatibility means every system; else one entry must match the model prefix and the OS.</summary>
        private bool IsCompatible(EgatherParser egather)
        {
            List<SystemCompatibility> systems = update.Package.SystemCompatibility;
            // An empty Os matches any OS. The model test is a case-insensitive prefix, so an Mtm
            // of "20AB" matches "20ABCTO1WW".
            return systems.Count == 0 || systems.Any(s =>
                egather.MTM.StartsWith(s.Mtm, StringComparison.OrdinalIgnoreCase)
                && (s.Os == "" || string.Compare(s.Os, egather.OS, true) == 0));
        }

        private bool InPackageFolder(Func<bool> evaluate)
        {
            // The current folder is process-wide. The finally block restores it even when a rule
            // throws, and a missing local folder leaves it unchanged.
            string folder = System.Environment.CurrentDirectory;
            try
            {
                if (update.LocalPath != null && Directory.Exists(update.LocalPath))
                {
                    System.Environment.CurrentDirectory = update.LocalPath;
                }
                return evaluate();
            }
            finally
            {
                System.Environment.CurrentDirectory = folder;
            }
        }

        private bool Evaluate(IRule rule)
        {
            ILogicalEnclosure logical = rule as ILogicalEnclosure;
            if (logical != null)
            {
                switch (rule.ElementName)
                {
                    // And needs every child and Or needs any one. Every other enclosure is the
                    // negation of And, so with no children And gives true, Or gives false and the
                    // others give false.
                    case "And": return logical.Rules.All(Evaluate);
                    case "Or": return logical.Rules.Any(Evaluate);
                    default: return !logical.Rules.All(Evaluate);
                }
            }
            XmlElement e = ((MethodRule)rule).Element;
            switch (rule.ElementName)
            {
                case "ExternalDetection":
                    return NoEgatherDetectionMethods.evalExternalDetection(e.InnerText.Trim(), e.GetAttribute("rc"));
                case "FileDate":
                    string[] dates = e.GetAttribute("date").Split(';');
                    // Without a timezone attribute, each date gets zone 0: "a;b" gives two dates
                    // with zones {0, 0}. A given timezone must split into ints.
                    int[] zones = e.HasAttribute("timezone") ? e.GetAttribute("timezone").Split(';').Select(int.Parse).ToArray() : new int[dates.Length];
                    return NoEgatherDetectionMethods.evalFileDate(e.GetAttribute("file"), e.GetAttribute("operator"), dates, zones);
                case "FileVersion":
                    return e.HasAttribute("version")
                        ? NoEgatherDetectionMethods.evalFileVersionByVersion(e.GetAttribute("file"), e.GetAttribute("version"))
                        : NoEgatherDetectionMethods.evalFileVersionByLevel(e.GetAttribute("file"), e.GetAttribute("level"));
                case "FileExists":
                    return NoEgatherDetectionMethods.evalFileExists(Texts(e, "File"));
                case "Coreq":
                    return EvaluateCoreq(e.GetAttribute("name"), e.GetAttribute("version"), e.GetAttribute("level"));
                case "FreeSpace":
                    return NoEgatherDetectionMethods.evalFreeSpace(e.GetAttribute("operator"), e.GetAttribute("size"));
                case "Memory":
                    return NoEgatherDetectionMethods.evalMemDetect(e.GetAttribute("operator"), e.GetAttribute("size"));
                case "Ioctl":
                    // The device type is parsed ignoring case; a bad type or index throws.
                    return NoEgatherDetectionMethods.evalIoctl(e.GetElementsByTagName("Device").Cast<XmlElement>().Select(d => new DeviceElement
                    {
                        Type = (DeviceType)Enum.Parse(typeof(DeviceType), d.GetAttribute("type"), true),
                        Index = int.Parse(d.GetAttribute("index")),
                        Parameter = d.GetAttribute("parameter")
                    }).ToArray());
                case "OpticalDrive":
                    return NoEgatherDetectionMethods.evalOpticalDrive(Texts(e, "Type"), Texts(e, "DeviceName"));
                // An unknown rule name is false, which fails an enclosing And.
                default:
                    return false;
            }
        }

        /// <summary>A matched coreq's update joins this update's CoreqUpdates.</summary>
        private bool EvaluateCoreq(string name, string version, string level)
        {
            // GetAttribute returns "" for a missing attribute, so without a version the coreq is
            // matched by level.
            bool byVersion = version != "";
            if (!(byVersion ? NoEgatherDetectionMethods.evalCoreqByVersion(name, version) : NoEgatherDetectionMethods.evalCoreqByLevel(name, level)))
            {
                return false;
            }
            // The first candidate with the same name, ignoring case, and a matching version or
            // level is taken. First throws when none matches.
            Update coreq = CandidateUpdates.First(u => string.Compare(u.Package.Name, name, true) == 0
                && (byVersion ? LevelVersionParser.parseVersion(version, u.Package.Version) : LevelVersionParser.parseLevel(level, u.Package.Version)));
            // A coreq is added only once, so evaluating again leaves the list unchanged.
            // OrderOfInstallProcessor reads this list to place the coreq first.
            Update[] known = update.Detector.CoreqUpdates ?? new Update[0];
            if (!known.Contains(coreq))
            {
                update.Detector.CoreqUpdates = known.Concat(new[] { coreq }).ToArray();
            }
            return true;
        }

        private static string[] Texts(XmlElement e, string name)
        {
            // GetElementsByTagName searches descendants at any depth.
            return e.GetElementsByTagName(name).Cast<XmlElement>().Select(x => x.InnerText.Trim()).ToArray();
        }
    }
}
