using System;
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
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vdp-tests", Guid.NewGuid().ToString("N"));

        public TestDir() => Directory.CreateDirectory(Path);

        public string File(string relative, byte[] bytes)
        {
            string file = System.IO.Path.Combine(Path, relative);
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
            using (var gz = new GZipStream(ms, CompressionLevel.Fastest)) gz.Write(rec, 1, rec.Length - 1);
            File(relative, ms.ToArray());
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    public static class Repo
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!System.IO.File.Exists(System.IO.Path.Combine(dir.FullName, "VDP.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// A program of the solution as its build left it, in the configuration of these tests.
        /// </summary>
        public static string Built(string folder, string name)
        {
            string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Parent.Name;
            return System.IO.Path.Combine(Root, folder, "bin", config, "net10.0", name + ".dll");
        }
    }
}
