/*
 * Test scaffolding: per-test temporary folders with plain, text or gzip passport files, lookup of
 * the solution root and built assemblies, and programs run as child processes. Run.Server returns
 * once the port accepts connections; Run.Program returns the exit code and combined output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Tests
{
    /// <summary>
    /// A folder of its own for a test: an archive for the STP stand-in, a working folder.
    /// </summary>
    public sealed class TestDir : IDisposable
    {
        /// <summary>
        /// A fresh GUID in N format (32 hex digits, no dashes) under the shared vdp-tests temp
        /// folder keeps parallel tests from sharing files.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vdp-tests", Guid.NewGuid().ToString("N"));

        public TestDir() => Directory.CreateDirectory(Path);

        public string File(string relative, byte[] bytes)
        {
            string file = System.IO.Path.Combine(Path, relative);
            // Creates any subfolders named in relative, so a path such as a/b/c.bin needs no
            // earlier setup.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllBytes(file, bytes);
            return file;
        }

        public string File(string relative, string text) => File(relative, Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// A passport file as the stand-in serves it: the PaspByte record less its first byte, gzip-compressed.
        /// </summary>
        public void Pasport(string relative, DataClient.Struct.Pasport p)
        {
            byte[] rec = p.PaspByte;
            var ms = new MemoryStream();
            // Skips the record's first byte; disposing the gzip stream first writes its trailer,
            // and ToArray still works on the closed MemoryStream.
            using (var gz = new GZipStream(ms, CompressionLevel.Fastest)) gz.Write(rec, 1, rec.Length - 1);
            File(relative, ms.ToArray());
        }

        public void Dispose()
        {
            // Recursive delete; an IOException, such as one from a file still open, is ignored so
            // cleanup does not fail the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    public static class Repo
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            // Walks up from the test binary folder, parent by parent, until one holds VDP.sln.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "VDP.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused loopback port, read back before the listener
            // releases it.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// A program of the solution as its build left it, in the configuration of these tests.
        /// </summary>
        public static string Built(string folder, string name)
        {
            // With a base folder such as Root/tests/bin/Debug/net10.0/, trimming the final
            // separator makes net10.0 the directory, so its parent's name gives Debug.
            string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar)).Parent.Name;
            return System.IO.Path.Combine(Root, folder, "bin", config, "net10.0", name + ".dll");
        }
    }

    /// <summary>
    /// A built program run as its user runs it, in its own working folder and settings.
    /// </summary>
    public static class Run
    {
        /// <summary>
        /// A server program left running until the test disposes it; returns once its port answers.
        /// </summary>
        public static System.Diagnostics.Process Server(string dll, IEnumerable<string> args, string workDir, int port)
        {
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(dll);
            foreach (var a in args) psi.ArgumentList.Add(a);
            var p = System.Diagnostics.Process.Start(psi);
            // Reading both redirected streams in the background keeps the server from stalling on
            // a full pipe.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Up to 300 tries with 100 ms pauses, about 30 seconds, before giving up.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using var c = new System.Net.Sockets.TcpClient("127.0.0.1", port);
                    return p;
                }
                catch (System.Net.Sockets.SocketException) { System.Threading.Thread.Sleep(100); }
            }
            // Kills the whole process tree so no server outlives a failed start.
            p.Kill(true);
            throw new TimeoutException(dll + " did not listen on " + port);
        }

        public static (int code, string output) Program(string exe, IEnumerable<string> args, string workDir, IDictionary<string, string> env, string input = null, int seconds = 120)
        {
            var psi = new ProcessStartInfo(exe) { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            foreach (var a in args) psi.ArgumentList.Add(a);
            foreach (var e in env) psi.Environment[e.Key] = e.Value;
            using var p = System.Diagnostics.Process.Start(psi);
            // Both outputs are read asynchronously before input is written, so neither pipe can
            // fill and deadlock the child.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            if (input != null) p.StandardInput.Write(input);
            p.StandardInput.Flush();
            // The default of 120 seconds waits 120000 ms.
            if (!p.WaitForExit(seconds * 1000))
            {
                p.Kill(true);
                throw new TimeoutException(exe + " did not end: " + output.Result + err.Result);
            }
            p.StandardInput.Close();
            // Output is stdout followed by stderr, not interleaved.
            return (p.ExitCode, output.Result + err.Result);
        }
    }
}
