// Stand-in for the plant's STP TCP server (not the real server): answers what 001's NETClient and
// 006's NetClient ask, computed from the files of one archive folder.
// Start: dotnet run --project stubs/StpServer -- <archive folder> [port]
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StpServer
{
    /// <summary>
    /// Serves an archive folder: yyyy/MM/dd/ passport files, current/VDP.NN passport files of the
    /// running furnaces, data/ day files. Each connection is served on its own, request after
    /// request, until the client closes it.
    /// </summary>
    public sealed class Server : IDisposable
    {
        private readonly string root;
        private readonly TcpListener listener;
        private readonly Encoding enc;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Server(string root, int port = 1070)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            enc = Encoding.GetEncoding(866);
            this.root = Path.GetFullPath(root);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(Accept);
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch { return; }
                new Thread(() => Serve(client)).Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new BinaryReader(stream);
                    while (true)
                    {
                        byte[] reply = Answer(reader.ReadUInt32(), reader);
                        if (reply == null) return;
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
            }
        }

        private string ReadString(BinaryReader reader)
        {
            uint len = reader.ReadUInt32();
            string val = enc.GetString(reader.ReadBytes((int)len));
            reader.ReadByte();
            return val;
        }

        /// <summary>
        /// The reply to one request, empty where none is due, null for an unknown code.
        /// </summary>
        private byte[] Answer(uint code, BinaryReader reader)
        {
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            switch (code)
            {
                case 0: // version
                    byte[] text = enc.GetBytes("STP TCP Server (stand-in) 1.0");
                    w.Write((uint)text.Length);
                    w.Write(text);
                    w.Write((byte)0);
                    break;
                case 8: // server_time
                    DateTime now = DateTime.Now;
                    w.Write((ushort)now.Year);
                    w.Write(new[] { (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second });
                    break;
                case 11: // keep_alive
                    break;
                case 2: // download
                case 21: // download_nh
                    string file = Path.Combine(root, "data", ReadString(reader));
                    if (!File.Exists(file)) { w.Write((byte)0); break; }
                    byte[] data = File.ReadAllBytes(file);
                    w.Write((byte)2);
                    w.Write((uint)data.Length);
                    for (int i = 0; i < data.Length; i += 65536)
                    {
                        int len = Math.Min(65536, data.Length - i);
                        w.Write((byte)1);
                        w.Write((uint)len);
                        w.Write(data, i, len);
                    }
                    w.Write((byte)255);
                    break;
                case 23: // dir_browse
                    reader.ReadByte(); // filter
                    string dir = Path.Combine(root, ReadString(reader));
                    if (!Directory.Exists(dir)) { w.Write((byte)0); break; }
                    foreach (string name in Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal))
                    {
                        byte[] bytes = enc.GetBytes(name);
                        w.Write((byte)1);
                        w.Write((uint)bytes.Length);
                        w.Write(bytes);
                        w.Write((byte)0);
                    }
                    w.Write((byte)255);
                    break;
                case 4: // pasp_download
                    string pasp = Path.Combine(root, ReadString(reader));
                    if (!File.Exists(pasp)) { w.Write((byte)0); break; }
                    using (var gz = new GZipStream(File.OpenRead(pasp), CompressionMode.Decompress))
                    {
                        w.Write((byte)1);
                        w.Flush();
                        gz.CopyTo(reply);
                    }
                    break;
                case uint.MaxValue: // by_name
                    string path = Path.Combine(root, ReadString(reader));
                    if (!File.Exists(path)) { w.Write((byte)0); break; }
                    w.Write((byte)1);
                    byte[] content = File.ReadAllBytes(path);
                    w.Write((uint)content.Length);
                    w.Write(content);
                    break;
                default:
                    return null;
            }
            w.Flush();
            return reply.ToArray();
        }

        public void Dispose() => listener.Stop();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: StpServer <archive folder> [port]");
                return;
            }
            using var server = new Server(args[0], args.Length > 1 ? int.Parse(args[1]) : 1070);
            Console.WriteLine("STP TCP Server stand-in: " + server.root + " on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
