/*
 * Checks the rule evaluators of NoEgatherDetectionMethods (alias M) and GUR2 against state built
 * for each test. That state is a file with a fixed UTC write time, a compiled library carrying a
 * file version, and a compiled tool that exits with its argument, signed with a certificate this
 * process trusts. There is also a devices list the device probes read through DEVICES_FILE. Memory
 * expectations come from /proc/meminfo, so they follow the machine running the tests.
 * GUR2.CandidateUpdates is static, which is one reason the class joins the serial "Tvsu"
 * collection; tests relying on it assign it first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Support;
using Tvsu.Beans;
using Tvsu.Gur;
using Tvt.XmlPackageProcessor;
using Xunit;
using M = Tvsu.Gur.NoEgatherDetectionMethods;

namespace Tests.Tvsu
{
    /// <summary>
    /// The rule evaluators against real state: files, a versioned assembly, signed and unsigned
    /// detection tools, the device probes' list, and this machine's memory and disks.
    /// </summary>
    [Collection("Tvsu")]
    public class DetectionMethodsTests : IDisposable
    {
        private readonly Sandbox box = new Sandbox();
        private readonly string stamped;
        private readonly string signedTool;

        /// <summary>
        /// Runs once per test, so the tools and library are compiled again each time.
        /// </summary>
        public DetectionMethodsTests()
        {
            Sandbox.StubsOnPath();
            stamped = box.PathIn("stamped.txt");
            File.WriteAllText(stamped, "x");
            // Set half an hour before midnight UTC, so a one-hour zone moves the file onto the
            // next day, as the FileDate cases rely on.
            File.SetLastWriteTimeUtc(stamped, new DateTime(2020, 6, 15, 23, 30, 0, DateTimeKind.Utc));
            signedTool = Tool(true);
            // The version is read from the AssemblyFileVersion attribute compiled into this
            // library.
            box.Compile("ver.dll", "[assembly: System.Reflection.AssemblyFileVersion(\"5.1.1.100\")] class V {}");
            File.WriteAllText(box.PathIn("devices"), "SMBIOS 1 0x10\nOPTICAL DVD-RAM HL-DT-ST DVDRAM GU90N\n");
            // Points this process's device probes at this sandbox's list, replacing the path the
            // collection fixture set.
            System.Environment.SetEnvironmentVariable("DEVICES_FILE", box.PathIn("devices"));
        }

        public void Dispose()
        {
            box.Dispose();
        }

        private static DeviceElement Device(DeviceType type, int index, string parameter)
        {
            return new DeviceElement { Type = type, Index = index, Parameter = parameter };
        }

        /// <summary>
        /// MemTotal is in kB: multiplying by 1024 gives bytes, and two divisions by 1024 give whole
        /// MB. For example, 16384000 kB gives 16000 MB.
        /// </summary>
        private static ulong MemoryMB()
        {
            string total = File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            return ulong.Parse(Regex.Match(total, @"\d+").Value) * 1024 / 1024 / 1024;
        }

        /// <summary>
        /// The tool returns the int parsed from its first argument, so the command line picks the
        /// exit code. Signing uses the per-process certificate because the evaluator checks trust
        /// inside this process.
        /// </summary>
        private string Tool(bool signed)
        {
            string tool = box.Compile(signed ? "check.exe" : "plain.exe", "class P { static int Main(string[] a) { return int.Parse(a[0]); } }");
            if (signed) box.SignTrustedForThisProcess(tool);
            return tool;
        }

        [Fact]
        public void T14_EveryEvaluatorAnswersFromThisMachine()
        {
            // Exit code 3 must appear in the comma-separated list "0,3".
            Assert.True(M.evalExternalDetection(signedTool + " 3", "0,3"));
            Assert.True(M.evalFileDate(stamped, "GT", new[] { "2020-6-15" }, new[] { 0 }));
            Assert.True(M.evalFileVersionByVersion(box.PathIn("ver.dll"), "5.1.1.100"));
            Assert.True(M.evalFileVersionByLevel(box.PathIn("ver.dll"), "5.1"));
            // True when any listed path exists; here the first is missing and the second present.
            Assert.True(M.evalFileExists(new[] { box.PathIn("missing"), stamped }));
            GUR2.CandidateUpdates = new[] { new Update(new Package { Name = "Driver", Version = "1.2.0.0" }) };
            // "driver" finds "Driver", and "1.2" matches 1.2.0.0.
            Assert.True(M.evalCoreqByVersion("driver", "1.2"));
            Assert.True(M.evalFreeSpace("GT", "1MB"));
            Assert.True(M.evalMemDetect("EQ", MemoryMB() + "MB"));
            Assert.True(M.evalIoctl(new[] { Device(DeviceType.SMAPI, 0, "0x1"), Device(DeviceType.SMBIOS, 1, "0x10") }));
            // The requested type is lower case while the devices list holds DVD-RAM.
            Assert.True(M.evalOpticalDrive(new[] { "dvd-ram" }, null));
        }

        [Fact]
        public void FileVersion_VersionAndLevelTables()
        {
            string dll = box.PathIn("ver.dll");
            // By version, all four parts must match, so 5.1.1 fails while leading zeros do not
            // matter.
            Assert.False(M.evalFileVersionByVersion(dll, "5.1.1"));
            Assert.True(M.evalFileVersionByVersion(dll, "05.01.1.100"));
            // By level, the given parts must match the leading parts of 5.1.1.100.
            foreach (string level in new[] { "5", "05.1", "5.01", "5.1.1", "5.1.1.100" })
                Assert.True(M.evalFileVersionByLevel(dll, level), level);
            // 5.1.100 fails on its third part, 5.2.7 on its second and 6 on its first.
            foreach (string level in new[] { "5.1.100", "5.2.7", "6" })
                Assert.False(M.evalFileVersionByLevel(dll, level), level);
            // A missing file answers false instead of throwing.
            Assert.False(M.evalFileVersionByLevel(box.PathIn("missing.dll"), "5"));
        }

        [Fact]
        public void Coreq_VersionPartWithALetterComparesAsTextAndBreaksNoOtherRule()
        {
            GUR2.CandidateUpdates = new[] { new Update(new Package { Name = "Tool", Version = "1.0a" }), new Update(new Package { Name = "Driver", Version = "1.2.0.0" }) };
            Assert.True(M.evalCoreqByVersion("driver", "1.2"));
            // A part containing a letter compares as text regardless of case, so 1.0A matches 1.0a
            // and 1.0b does not.
            Assert.True(M.evalCoreqByLevel("tool", "1.0A"));
            Assert.False(M.evalCoreqByVersion("tool", "1.0b"));
        }

        [Fact]
        public void FileDate_OperatorsBoundsAndTimeZones()
        {
            Assert.True(M.evalFileDate(stamped, "eq", new[] { "2020-6-15" }, new[] { 0 }));
            // A zone of 1 moves the file's time onto the following day.
            Assert.True(M.evalFileDate(stamped, "EQ", new[] { "2020-6-16" }, new[] { 1 }));
            Assert.False(M.evalFileDate(stamped, "LT", new[] { "2020-6-15" }, new[] { 0 }));
            Assert.True(M.evalFileDate(stamped, "LT", new[] { "2020-6-16" }, new[] { 0 }));
            Assert.True(M.evalFileDate(stamped, "BT", new[] { "2020-6-15", "2020-6-16" }, new[] { 0, 0 }));
            Assert.False(M.evalFileDate(stamped, "BT", new[] { "2020-6-14", "2020-6-15" }, new[] { 0, 0 }));
            // Each bound takes its own zone, and with 1 on the upper bound this range no longer
            // holds the file.
            Assert.True(M.evalFileDate(stamped, "BT", new[] { "2020-6-14", "2020-6-16" }, new[] { 0, 1 }) == false);
            // BT with a single bound answers false rather than throwing.
            Assert.False(M.evalFileDate(stamped, "BT", new[] { "2020-6-15" }, new[] { 0 }));
            Assert.False(M.evalFileDate(stamped, "NE", new[] { "2020-6-15" }, new[] { 0 }));
            // An invalid date answers false rather than throwing.
            Assert.False(M.evalFileDate(stamped, "EQ", new[] { "2020-13-15" }, new[] { 0 }));
        }

        [Fact]
        public void ExternalDetection_MalformedCodesPass_UntrustedToolRefused_CodeMustMatch()
        {
            // A code list that is not numeric passes without running anything.
            Assert.True(M.evalExternalDetection("anything.exe", "zero"));
            // The unsigned tool is refused even though its exit code would match.
            Assert.False(M.evalExternalDetection(Tool(false) + " 0", "0"));
            Assert.False(M.evalExternalDetection(signedTool + " 4", "0,3"));
            Assert.False(M.evalExternalDetection("", "0"));
        }

        [Fact]
        public void IoctlBitsMapToDevices_OpticalTypeBits()
        {
            Assert.False(M.evalIoctl(new[] { Device(DeviceType.SMAPI, 0, "0x1"), Device(DeviceType.WWAN, 0, "0x10") }));
            // SMAPI 0 0x00000003 fails until the devices list holds that line; appending it shows
            // the list is read again on each call.
            Assert.False(M.evalIoctl(new[] { Device(DeviceType.SMAPI, 0, "0x00000003") }));
            File.AppendAllText(box.PathIn("devices"), "SMAPI 0 0x00000003\n");
            Assert.True(M.evalIoctl(new[] { Device(DeviceType.SMAPI, 0, "0x00000003") }));
            Assert.True(M.evalOpticalDrive(new[] { "CD-ROM", "DVD-RAM" }, new string[0]));
            Assert.False(M.evalOpticalDrive(new[] { "BD-ROM", "unknown" }, null));
            Assert.False(M.evalOpticalDrive(null, null));
        }

        [Fact]
        public void MemoryAndFreeSpace_MBAndGBSizes()
        {
            ulong mb = MemoryMB();
            Assert.True(M.evalMemDetect("gt", (mb - 1) + "MB"));
            // GB counts 1024 MB, so one GB more than the machine's memory in whole GB is more than
            // it has.
            Assert.True(M.evalMemDetect("LT", (mb / 1024 + 1) + "GB"));
            Assert.False(M.evalMemDetect("GT", (mb / 1024 + 1) + "gb"));
            // An unrecognised unit such as TB answers false, as does a size with no unit below.
            Assert.False(M.evalMemDetect("GT", "1TB"));
            Assert.True(M.evalFreeSpace("LT", "1000000GB"));
            Assert.False(M.evalFreeSpace("EQ", "1MB"));
            Assert.False(M.evalFreeSpace("GT", "12"));
        }

        /// <summary>
        /// LocalPath is the package folder, which %PACKAGEPATH% resolves to. Each call rewrites the
        /// same pkg.xml.
        /// </summary>
        private Update Descriptor(string rules)
        {
            string folder = box.PathIn("pkg");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "pkg.xml"),
                "<Package id=\"pkg\" name=\"tool\" version=\"1.0\"><Title>Tool</Title>" + rules + "</Package>");
            return new Update(Package.Load(Path.Combine(folder, "pkg.xml"))) { LocalPath = folder };
        }

        [Fact]
        public void Gur2JudgesADescriptorFromThisMachine()
        {
            // Every And branch holds on this machine. The Or passes through the coreq on driver,
            // since file version 9 fails.
            Update update = Descriptor(
                "<SystemCompatibility><System mtm=\"\" os=\"\"/></SystemCompatibility>" +
                "<Dependencies><And><Memory operator=\"GT\" size=\"1MB\"/><Not><FileExists><File>%PACKAGEPATH%/absent</File></FileExists></Not>" +
                "<Or><Coreq name=\"driver\" level=\"1\"/><FileVersion file=\"" + box.PathIn("ver.dll") + "\" version=\"9\"/></Or>" +
                "<FileDate file=\"" + stamped + "\" operator=\"BT\" date=\"2020-6-1;2020-7-1\" timezone=\"0;0\"/>" +
                "<Ioctl><Device type=\"SMBIOS\" index=\"1\" parameter=\"0x10\"/></Ioctl><OpticalDrive><Type>DVD-RAM</Type></OpticalDrive></And></Dependencies>" +
                "<DetectInstall><FileExists><File>%PACKAGEPATH%/installed.flag</File></FileExists></DetectInstall>");
            Update driver = new Update(new Package { Name = "Driver", Version = "1.2.0.0" });
            GUR2.CandidateUpdates = new[] { driver };
            GUR2 gur = GUR2.CreateGur(update);
            // The flag turns on the SystemCompatibility check; empty mtm and os pass it.
            Assert.True(gur.EvaluateDependencies(true));
            // The coreq matched during evaluation is recorded on the update's detector.
            Assert.Equal(new[] { driver }, update.Detector.CoreqUpdates);
            // DetectInstall looks for installed.flag at evaluation time, so creating it flips the
            // answer.
            Assert.False(gur.EvaluateDetectInstall());
            File.WriteAllText(Path.Combine(update.LocalPath, "installed.flag"), "");
            Assert.True(gur.EvaluateDetectInstall());

            GUR2.CandidateUpdates = new Update[0];
            // With no candidates the coreq fails, the Or's other branch fails too, and the whole
            // And is false.
            Assert.False(gur.EvaluateDependencies(false));
        }

        [Fact]
        public void Gur2_SystemCompatibilityAgainstInventory()
        {
            Update other = Descriptor("<SystemCompatibility><System mtm=\"ZZZ-no-such-model\" os=\"\"/></SystemCompatibility>");
            // An unknown model fails only when the flag asks for the system check.
            Assert.False(GUR2.CreateGur(other).EvaluateDependencies(true));
            Assert.True(GUR2.CreateGur(other).EvaluateDependencies(false));
            Update none = Descriptor("<Dependencies/>");
            Assert.True(GUR2.CreateGur(none).EvaluateDependencies(true));
            // A descriptor without DetectInstall answers false.
            Assert.False(GUR2.CreateGur(none).EvaluateDetectInstall());
        }
    }
}
