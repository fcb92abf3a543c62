using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace selmeria.Tests
{
    /// <summary>
    /// The device stand-in as the tests see it: a fresh state file and registry image for each
    /// test, what the stand-in prints, and the programs started the way the README starts them.
    /// </summary>
    public class Device
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string Registry = CopyRegistry();

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "selmeria-" + Guid.NewGuid().ToString("N"));
        public string StatePath { get { return Path.Combine(Dir, "mxdev.state"); } }

        public Device(params string[] state)
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllLines(StatePath, state);
            Environment.SetEnvironmentVariable("MXDEV_STATE", StatePath);
            // The library's own registry calls (in this process) read the image copied once.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
        }

        static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "selmeria.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>Copies the registry image, over what the folder given holds.</summary>
        public static string CopyRegistry(string to = null)
        {
            to = to ?? Path.Combine(Path.GetTempPath(), "selmeria-registry-" + Guid.NewGuid().ToString("N"));
            string from = Path.Combine(Root, "stubs", "registry");
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            return to;
        }

        /// <summary>The value of a key in the state file, or null.</summary>
        public string this[string key]
        {
            get
            {
                string line = File.ReadAllLines(StatePath).FirstOrDefault(l => l == key || l.StartsWith(key + " "));
                return line == null ? null : line.Substring(Math.Min(line.Length, key.Length + 1));
            }
        }

        public void Set(string key, string value)
        {
            File.WriteAllLines(StatePath, File.ReadAllLines(StatePath).Where(l => !l.StartsWith(key + " ")).Concat(new[] { key + " " + value }));
        }

        /// <summary>The UART mode of a port as the registers hold it.</summary>
        public int Uart(int port)
        {
            return (int)((uint.Parse(this["uart"] ?? "0") >> (2 * (port - 1))) & 3);
        }

        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags, int mode);

        /// <summary>Runs the action in this process and gives what the stand-in printed meanwhile.</summary>
        public string Log(Action action)
        {
            string path = Path.Combine(Dir, "device.log");
            int saved = dup(2), file = open(path, 0x41 | 0x200, 420); // O_WRONLY | O_CREAT | O_TRUNC
            dup2(file, 2);
            try { action(); }
            finally { dup2(saved, 2); close(saved); close(file); }
            return File.ReadAllText(path);
        }

        public class Result
        {
            public string Out, Err;
            public int Code;
        }

        /// <summary>
        /// Starts a program as the README does, in this device's folder, with its own copy of the
        /// registry image, and types the input lines after the delay given (null: none, standard input
        /// stays open); waits at most the time given.
        /// </summary>
        public Result Run(string program, string input = "", int seconds = 30, string registry = null, int typeAfter = 0)
        {
            string name = Path.GetFileName(program);
            bool net10 = name.StartsWith("007") || name.StartsWith("015");
            string exe = Path.Combine(Root, program, "bin", "Debug", net10 ? "net10.0" : "net48", name + (net10 ? ".dll" : ".exe"));
            var start = new ProcessStartInfo(net10 ? "dotnet" : "mono", "\"" + exe + "\"")
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs", "bin");
            start.EnvironmentVariables["MXDEV_STATE"] = StatePath;
            string own = Path.Combine(Dir, "registry");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry ?? (Directory.Exists(own) ? own : CopyRegistry(own));
            using (var p = Process.Start(start))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                var error = p.StandardError.ReadToEndAsync();
                if (input != null)
                {
                    Thread.Sleep(typeAfter);
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                }
                Assert.True(p.WaitForExit(seconds * 1000), name + " did not end");
                return new Result { Out = output.Result, Err = error.Result, Code = p.ExitCode };
            }
        }

        /// <summary>A value of the registry image that a program run with this device left.</summary>
        public string RegistryValue(string key, string name)
        {
            string file = Path.Combine(Dir, "registry", "LocalMachine", key.ToLower().Replace('\\', '/'), "values.xml");
            return XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }
    }
}
