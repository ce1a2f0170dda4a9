/*
 * Runs WindowsServiceInstaller's launch helpers against small shell scripts in a sandbox folder,
 * so each test can see the working folder, the arguments and the exit code that a helper passes
 * on. The constructor puts stub programs on the path before any helper runs. One test checks that
 * a forced reboot on .msi and .msu targets swaps in /norestart and sets the shared reboot flag.
 * Another checks that an empty folder, a null command or a missing program gives int.MinValue.
 */
using System;
using System.IO;
using Tests.Support;
using Tvsu.Engine;
using Tvsu.Util;
using Tvt.XmlPackageProcessor;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class WindowsServiceInstallerTests : IDisposable
    {
        private readonly Sandbox box = new Sandbox();

        public WindowsServiceInstallerTests()
        {
            Sandbox.StubsOnPath();
        }

        public void Dispose()
        {
            box.Dispose();
        }

        /// <summary>A program that records its folder and arguments, then exits with the code.</summary>
        private string Program(string name, int code)
        {
            string file = box.PathIn(name);
            // The script writes "$(pwd) $*" to name.out beside itself. For example, setup.sh run
            // in box.Dir with "-s -q" writes "box.Dir -s -q", and Output reads it back trimmed.
            File.WriteAllText(file, "#!/bin/sh\necho \"$(pwd) $*\" > \"$(dirname \"$0\")/" + name + ".out\"\nexit " + code + "\n");
            Sandbox.MakeExecutable(file);
            return file;
        }

        private string Output(string name)
        {
            return File.ReadAllText(box.PathIn(name + ".out")).Trim();
        }

        [Fact]
        public void T15_EachInstallTypeRunsInItsDirectoryAndReturnsTheExitCode()
        {
            Program("setup.sh", 7);
            Assert.Equal(7, WindowsServiceInstaller.ExecuteCommand(box.Dir, "setup.sh", "-s -q"));
            Assert.Equal(box.Dir + " -s -q", Output("setup.sh"));

            Program("hidden.sh", 0);
            Assert.Equal(0, WindowsServiceInstaller.ExecuteHideCommand(box.Dir, "hidden.sh", "x"));
            Assert.Equal(box.Dir + " x", Output("hidden.sh"));

            Program("shell.sh", 3);
            Assert.Equal(3, WindowsServiceInstaller.ExecuteShell(box.Dir, "shell.sh", ""));
            // With an empty argument string only the folder remains once Output trims the line.
            Assert.Equal(box.Dir, Output("shell.sh"));

            Program("offer.sh", 5);
            // The overload taking a severity of Offer and null arguments still runs the script and
            // returns its exit code of 5.
            Assert.Equal(5, WindowsServiceInstaller.ExecuteCommand(SeverityType.Offer, box.Dir, "offer.sh", null));

            // The INF lists one device id; ExecuteInf returns 0 only when the given hardware id
            // matches it, and a different id or a missing file gives a nonzero result.
            File.WriteAllText(box.PathIn("drv.inf"), "[Devices]\n%Dev% = Install, PCI\\VEN_8086&DEV_1234\n");
            Assert.Equal(0, WindowsServiceInstaller.ExecuteInf(box.Dir, "drv.inf", "PCI\\VEN_8086&DEV_1234"));
            Assert.NotEqual(0, WindowsServiceInstaller.ExecuteInf(box.Dir, "drv.inf", "PCI\\VEN_1111"));
            Assert.NotEqual(0, WindowsServiceInstaller.ExecuteInfByCompatibleID(box.Dir, "none.inf", "PCI\\VEN_8086"));
        }

        [Fact]
        public void ForceReboot_MsiAndMsuGetNoRestartSwitch_OthersKeepTheirArguments()
        {
            // BNeedReboot is static and shared by the collection, so it is cleared before the test
            // and again at its end.
            ExitWindows.BNeedReboot = false;
            Program("setup.exe", 0);
            WindowsServiceInstaller.ExecuteCommand(box.Dir, "setup.exe", "/forcerestart", RebootType.FORCE_REBOOT);
            // For a target that is neither .msi nor .msu, the arguments pass through unchanged,
            // /forcerestart included, and the reboot flag stays false.
            Assert.Equal(box.Dir + " /forcerestart", Output("setup.exe"));
            Assert.False(ExitWindows.BNeedReboot);

            Program("patch.msu", 0);
            WindowsServiceInstaller.ExecuteCommand(box.Dir, "patch.msu", "/quiet /forcerestart", RebootType.FORCE_REBOOT);
            // For a .msu target, /forcerestart is replaced by /norestart.
            Assert.Equal(box.Dir + " /quiet /norestart", Output("patch.msu"));

            Program("app.msi", 0);
            WindowsServiceInstaller.ExecuteCommand(SeverityType.Critical, box.Dir, "app.msi", "/q", RebootType.FORCE_REBOOT);
            // For a .msi target without a restart switch, /norestart is appended, and the flag is
            // set in place of the restart.
            Assert.Equal(box.Dir + " /q /norestart", Output("app.msi"));
            Assert.True(ExitWindows.BNeedReboot);
            ExitWindows.BNeedReboot = false;
        }

        [Fact]
        public void EmptyDirectoryOrCommandGivesMinValue()
        {
            Assert.Equal(int.MinValue, WindowsServiceInstaller.ExecuteCommand("", "setup.sh", ""));
            Assert.Equal(int.MinValue, WindowsServiceInstaller.ExecuteCommand(box.Dir, null, ""));
            // A program that does not exist gives int.MinValue rather than an exception.
            Assert.Equal(int.MinValue, WindowsServiceInstaller.ExecuteCommand(box.Dir, "no-such-program", ""));
        }
    }
}
