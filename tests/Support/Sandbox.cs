using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests.Support
{
    /// <summary>
    /// A temporary folder with its own Mono registry, task store and certificate stores, in which the
    /// built programs and the stand-ins of stubs/ run as processes.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        public static readonly string Root = FindRoot();

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "tvsu-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        public Sandbox()
        {
            Directory.CreateDirectory(Dir);
            Env["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            Env["SCHTASKS_STORE"] = Path.Combine(Dir, "store");
            Env["XDG_CONFIG_HOME"] = Path.Combine(Dir, "config");
            Env["ALLUSERSPROFILE"] = Path.Combine(Dir, "programdata");
            Env["PATH"] = Path.Combine(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
        }

        public string InstallDir { get { return Path.Combine(Dir, "install") + "/"; } }

        public string PathIn(params string[] parts)
        {
            return Path.Combine(new[] { Dir }.Concat(parts).ToArray());
        }

        /// <summary>Lays out the install folder with stubs/install.sh.</summary>
        public Sandbox Install()
        {
            Check(Run(Path.Combine(Root, "stubs", "install.sh"), InstallDir));
            return this;
        }

        public int Run(string file, params string[] args)
        {
            string output;
            return Run(out output, file, args);
        }

        public int Run(out string output, string file, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = Dir;
            foreach (KeyValuePair<string, string> pair in Env)
            {
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                output = process.StandardOutput.ReadToEnd() + error;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Signs a file with a test certificate that this sandbox's Mono trusts.</summary>
        public void SignTrusted(string file)
        {
            string cer = PathIn("test.cer"), pvk = PathIn("test.pvk"), spc = PathIn("test.spc");
            Check(Run("makecert", "-r", "-n", "CN=Tvsu Test Signer", "-sv", pvk, cer));
            Check(Run("cert2spc", cer, spc));
            Check(Run("signcode", "-spc", spc, "-v", pvk, file));
            Check(Run("certmgr", "-add", "-c", "Trust", cer));
        }

        /// <summary>Puts the stand-ins of stubs/bin first on this process's PATH.</summary>
        public static void StubsOnPath()
        {
            string bin = Path.Combine(Root, "stubs", "bin");
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.StartsWith(bin + ":")) Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        }

        private static readonly string processConfigHome = ConfigHomeOfThisProcess();

        /// <summary>
        /// Signs a file with a test certificate that this test process trusts. Mono reads its
        /// certificate stores below XDG_CONFIG_HOME (set when this class loads) once a process, so
        /// the certificate is made and trusted before the first check.
        /// </summary>
        public void SignTrustedForThisProcess(string file)
        {
            string cer = Path.Combine(processConfigHome, "test.cer"), pvk = Path.Combine(processConfigHome, "test.pvk"), spc = Path.Combine(processConfigHome, "test.spc");
            Env["XDG_CONFIG_HOME"] = processConfigHome;
            lock (typeof(Sandbox))
            {
                if (!File.Exists(spc))
                {
                    Directory.CreateDirectory(processConfigHome);
                    Check(Run("makecert", "-r", "-n", "CN=Tvsu Test Signer", "-sv", pvk, cer));
                    Check(Run("certmgr", "-add", "-c", "Trust", cer));
                    Check(Run("cert2spc", cer, spc));
                }
            }
            Check(Run("signcode", "-spc", spc, "-v", pvk, file));
        }

        private static string ConfigHomeOfThisProcess()
        {
            string home = Path.Combine(Path.GetTempPath(), "tvsu-tests-config-" + Process.GetCurrentProcess().Id);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            return home;
        }

        /// <summary>Compiles C# source into an assembly in the sandbox (exe or library by its name).</summary>
        public string Compile(string name, string source)
        {
            string cs = PathIn(name + ".cs"), output = PathIn(name);
            File.WriteAllText(cs, source);
            Check(Run("mcs", "-target:" + (name.EndsWith(".dll") ? "library" : "exe"), "-out:" + output, cs));
            return output;
        }

        public static void MakeExecutable(string file)
        {
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
        }

        private static void Check(int code)
        {
            if (code != 0) throw new InvalidOperationException("a sandbox command failed with " + code);
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Tvsu.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}
