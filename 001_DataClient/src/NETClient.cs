using DataClient.Struct;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DataClient
{
    /// <summary>
    /// Main class for network communication with Client and Server.
    /// </summary>
    public class NETClient
    {
        private readonly Logger log = LogManager.GetCurrentClassLogger();
        private Encoding enc;
        private TcpClient tcpC = null;
        private NetStatus stat = new NetStatus();
        private string ip = "127.0.0.1";
        private int port = 1070;
        /// <summary>
        /// Together with retryInterval this sets how long a read waits on silence. With the
        /// defaults, 3 empty polls of 1 s each give about 3 s.
        /// </summary>
        private int retryCount = 3;
        private double retryInterval = 1;

        // Constructors
        /// <summary>
        /// Default contructor with 127.0.0.1, port 1070.
        /// </summary>
        public NETClient()
        {
            // Code page 866 must be registered before GetEncoding can return it. Every string sent
            // or received goes through this encoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            enc = Encoding.GetEncoding(866);

            // The client is created unconnected. Connect opens it on demand.
            tcpC = new TcpClient();
        }
        /// <summary>
        /// Сonstructor with with allow to specify endpoint.
        /// </summary>
        /// <param name="ip">Ip for client.</param>
        /// <param name="port">Port for client.</param>
        public NETClient(string ip, int port)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            enc = Encoding.GetEncoding(866);

            // The setters validate their input: an unparseable IP keeps the default and the port
            // is clamped.
            Ip = ip;
            Port = port;
            tcpC = new TcpClient();
        }

        // Private methods
        /// <summary>
        /// Receives all bytes from stream until the server stops sending.
        /// </summary>
        /// <param name="ns">Network stream.</param>
        /// <returns>Received bytes.</returns>
        private byte[] ReceiveBytesFull(NetworkStream ns)
        {
            try
            {
                // uint.MaxValue is never reached in practice, so this reads until the stream stays
                // idle for retryCount polls.
                return ReceiveBytesFixSize(ns, uint.MaxValue);
            }
            catch { throw; }
        }

        /// <summary>
        /// Receives the given count of bytes from stream.
        /// </summary>
        /// <param name="ns">Network stream.</param>
        /// <param name="size">Count of bytes.</param>
        /// <returns>Received bytes.</returns>
        private byte[] ReceiveBytesFixSize(NetworkStream ns, uint size)
        {
            // Zero is rejected because the read loop could never reach a requested size of zero.
            if (size == 0) throw new ArgumentException("Size can't be zero.");
            if (!ns.Socket.Connected) throw new InvalidOperationException("NetworkStream not connected to server.");
            if (!ns.CanRead) throw new IOException("NetworkStream not access to Read.");

            List<byte> list = new();
            int retry = 0;

            do
            {
                // The socket is checked on every poll, so a drop during a wait is reported as a
                // timeout.
                if (!ns.Socket.Connected) throw new TimeoutException("Server drop connection.");
                if (!ns.DataAvailable)
                {
                    // The wait is retryInterval in whole milliseconds, e.g. 1.5 gives 1500 ms.
                    // Only consecutive empty polls count toward retryCount.
                    Task.Delay(Convert.ToInt32(Math.Floor(retryInterval * 1000))).Wait();
                    retry++;
                }
                else
                {
                    // Any arrival resets the count, so a slow but steady sender is never cut off.
                    retry = 0;
                    // Reads at most 1024 bytes and never past size, e.g. size 3000 is read as
                    // 1024, 1024 and 952.
                    long chunk = size - list.Count > 1024 ? 1024 : size - list.Count;
                    byte[] buf = new byte[chunk];
                    int read = ns.Read(buf, 0, buf.Length);
                    for (int i = 0; i < read; i++) list.Add(buf[i]);
                    if (list.Count == size) return list.ToArray();
                }
            }
            while (retry < retryCount);

            // On timeout the bytes received so far are returned, possibly none. Callers must check
            // the length.
            return list.ToArray();
        }

        /// <summary>
        /// Writes bytes to stream.
        /// </summary>
        /// <param name="ns">Network stream.</param>
        /// <param name="arr">Bytes to send.</param>
        /// <returns>True if bytes were written.</returns>
        private bool SendBytes(NetworkStream ns, byte[] arr)
        {
            // Precondition failures throw, while write failures are reported as false.
            if (!ns.Socket.Connected) throw new InvalidOperationException("NetworkStream not connected to server.");
            if (!ns.CanWrite) throw new IOException("NetworkStream not access to Write.");

            try
            {
                ns.Write(arr, 0, arr.Length);
            }
            catch
            {
                return false;
            }
            return true;
        }

        // Public methods
        /// <summary>
        /// Builds request bytes: code, prefix, length-prefixed string and postfix.
        /// </summary>
        /// <param name="code">Code of task.</param>
        /// <param name="val">String value.</param>
        /// <param name="prefix">Bytes before string.</param>
        /// <param name="postfix">Bytes after string.</param>
        /// <returns>Request bytes.</returns>
        public byte[] CreateCode(uint code, string val = null, byte[] prefix = null, byte[] postfix = null)
        {
            // Layout: 4-byte code, prefix, 4-byte character count, text in code page 866, a 0
            // terminator, then postfix. With code 2 and "ab" on a little-endian host this gives 02
            // 00 00 00 02 00 00 00 61 62 00. The terminator is not included in the count.
            List<byte> list = new();
            list.AddRange(BitConverter.GetBytes(code));
            if (prefix != null) list.AddRange(prefix);
            if (val != null)
            {
                list.AddRange(BitConverter.GetBytes((uint)val.Length));
                list.AddRange(enc.GetBytes(val));
                list.Add(0);
            }
            if (postfix != null) list.AddRange(postfix);
            return list.ToArray();
        }

        /// <summary>
        /// Connects to server.
        /// </summary>
        /// <returns>True if connected.</returns>
        public bool Connect()
        {
            // An already open connection is reused as is.
            if (Connected()) return true;

            // Close nulls the client, so a fresh one is created here.
            if (tcpC == null) tcpC = new TcpClient();
            try
            {
                // Parse cannot fail on a stored IP, because the Ip setter only keeps parseable
                // values. Connection errors become false.
                tcpC.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            }
            catch
            {
                return false;
            }
            return Connected();
        }

        /// <summary>
        /// Connection state.
        /// </summary>
        /// <returns>True if connected.</returns>
        public bool Connected()
        {
            return tcpC != null && tcpC.Connected;
        }

        /// <summary>
        /// Closes client.
        /// </summary>
        public void Close()
        {
            if (tcpC != null)
            {
                tcpC.Close();
                // Nulled so that the next Connect builds a new client.
                tcpC = null;
            }
        }

        /// <summary>
        /// Sends bytes to server.
        /// </summary>
        /// <param name="send">Bytes to send.</param>
        /// <returns>True if bytes were sent.</returns>
        public bool SendBytes(byte[] send)
        {
            if (!Connected()) return false;

            try
            {
                return SendBytes(tcpC.GetStream(), send);
            }
            catch { throw; }
        }

        /// <summary>
        /// Receives all available bytes from server.
        /// </summary>
        /// <returns>Received bytes or null.</returns>
        public byte[] ReceiveBytes()
        {
            if (!Connected()) return null;

            try
            {
                // Any failure becomes null, unlike the sized overload, which rethrows.
                return ReceiveBytesFull(tcpC.GetStream());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Receives the given count of bytes from server.
        /// </summary>
        /// <param name="size">Count of bytes.</param>
        /// <returns>Received bytes, or null when not connected.</returns>
        public byte[] ReceiveBytes(uint size)
        {
            if (!Connected()) return null;

            try
            {
                byte[] bytes = ReceiveBytesFixSize(tcpC.GetStream(), size);
                // An empty result means nothing arrived within the retry window. A partial result
                // shorter than size is returned as is.
                if (bytes.Length == 0) throw new TimeoutException("Server not answer.");
                return bytes;
            }
            catch { throw; }
        }

        /// <summary>
        /// Starts a task and opens connection if needed. Throws IOException while another task runs
        /// (that task's status stays), InvalidOperationException when no connection can be made.
        /// </summary>
        /// <returns>True if connection was opened by this call.</returns>
        private bool My_Connect()
        {
            // A call made while another task runs throws before touching the status, so the
            // running task keeps its state.
            if (stat.stat == NetStatus.Status.in_progress) throw new IOException("Previous method not finished.");
            stat.stat = NetStatus.Status.in_progress;

            // Returns false for an existing connection, so each caller closes only what it opened
            // itself.
            if (Connected()) return false;

            // The status is left in_progress here. Every caller catches this exception and calls
            // My_Close to reset it.
            if (!Connect()) throw new InvalidOperationException("Can't create connection.");
            return true;
        }

        /// <summary>
        /// Finishes a task and closes connection if needed.
        /// </summary>
        /// <param name="needClose">Close connection.</param>
        private void My_Close(bool needClose)
        {
            if (needClose) Close();
            // complete is turned back into wait on the next read of Status.
            stat.stat = NetStatus.Status.complete;
        }

        /// <summary>
        /// Requests file from server and receives its data.
        /// </summary>
        /// <param name="code">Code.download or Code.download_nh.</param>
        /// <param name="date">Date of downloading the file.</param>
        /// <param name="vdp">Number of VDP of the file being downloaded.</param>
        /// <param name="idx">Index of file being downloaded.</param>
        /// <returns>Byte[] array with file data.</returns>
        private byte[] GetFile(Code code, DateTime date, int vdp, int idx)
        {
            if (code != Code.download_nh && code != Code.download) throw new ArgumentException("Wrong code for this method.");
            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            // The file name is yyyyMMdd, a dot, the VDP in at least two digits and idx as one hex
            // digit taken modulo 16, e.g. vdp 7 with idx 26 gives ".07A".
            string name = date.ToString("yyyyMMdd") + "." + vdp.ToString("D2") + (idx % 16).ToString("X1");

            try
            {
                if (!SendBytes(CreateCode((uint)code, name))) throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            List<byte> list = new();
            bool end = false;

            try
            {
                double oldInterval = 0;
                int oldCount = 0;
                bool restore = false;
                do
                {
                    // Each frame of the reply starts with a single flag byte.
                    byte[] bytes = ReceiveBytes(1);
                    // The saved retry settings are restored only after the flag following flag 3
                    // has been read, so the longer wait covers exactly that one read.
                    if (restore)
                    {
                        RetryInterval = oldInterval;
                        RetryCount = oldCount;
                        restore = false;
                    }
                    switch (bytes[0])
                    {
                        // Both 0 and 255 end the transfer, and the data gathered so far is
                        // returned.
                        case 0:
                        case 255:
                            end = true;
                            break;
                        case 1:
                            // Flag 1 carries a 4-byte length followed by that many data bytes.
                            // stat.size tracks progress for Status.
                            list.AddRange(ReceiveBytes(BitConverter.ToUInt32(ReceiveBytes(4))));
                            stat.size = (uint)list.Count;
                            break;
                        case 2:
                            // Flag 2 gives the total size, which Status divides by.
                            stat.fullSize = BitConverter.ToUInt32(ReceiveBytes(4));
                            break;
                        case 3:
                            // Flag 3 lets the next flag read wait up to 5 polls of 1 s. The
                            // caller's settings are saved first.
                            restore = true;
                            oldInterval = RetryInterval;
                            RetryInterval = 1;
                            oldCount = RetryCount;
                            RetryCount = 5;
                            break;
                        default:
                            // The rest of the reply is drained before throwing, so leftover bytes
                            // cannot be read as the answer to the next request on a kept
                            // connection.
                            ReceiveBytes();
                            throw new ArgumentException("Wront flag when get files.");
                    }
                }
                while (!end);
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
            return list.ToArray();
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform file operations.
        /// The method waits for a response from the server and returns an array of bytes containing the file data.
        /// </summary>
        /// <param name="date">Date of downloading the file.</param>
        /// <param name="vdp">Number of VDP of the file being downloaded.</param>
        /// <param name="idx">Index of file being downloaded.</param>
        /// <returns>Byte[] array with file data.</returns>
        public byte[] Full_Download_NH(DateTime date, int vdp, int idx)
        {
            try
            {
                return GetFile(Code.download_nh, date, vdp, idx);
            }
            catch { throw; }
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform file operations.
        /// The method waits for a response from the server and returns an array of bytes containing the file data.
        /// </summary>
        /// <param name="date">Date of downloading the file.</param>
        /// <param name="vdp">Number of VDP of the file being downloaded.</param>
        /// <param name="idx">Index of file being downloaded.</param>
        /// <returns>Byte[] array with file data.</returns>
        public byte[] Full_Download(DateTime date, int vdp, int idx)
        {
            try
            {
                return GetFile(Code.download, date, vdp, idx);
            }
            catch { throw; }
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform file operations.
        /// The method waits for a response from the server and returns an array of bytes containing the file data.
        /// </summary>
        /// <param name="val">Full file path.</param>
        /// <returns>Byte[] array with file data.</returns>
        public byte[] Full_By_Name(string val)
        {
            // An empty name returns null without contacting the server.
            if (String.IsNullOrEmpty(val)) return null;
            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            try
            {
                if (!SendBytes(CreateCode((uint)Code.by_name, val))) throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            byte[] arr = null;

            try
            {
                byte[] bytes = ReceiveBytes(1);
                // Flag 0 and unknown flags both end with null; unknown flags have their remaining
                // bytes drained first.
                switch (bytes[0])
                {
                    //Error
                    case 0:
                        break;
                    case 1:
                        arr = ReceiveBytes(BitConverter.ToUInt32(ReceiveBytes(4)));
                        break;
                    default:
                        ReceiveBytes();
                        break;
                }
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
            return arr;
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform string operations.
        /// The method waits for a response from the server and returns an array of UNICODE strings Rows containing the names of directories, subdirectories and files.
        /// </summary>
        /// <param name="dir">Root dir path for browsing.</param>
        /// <returns>Array of files or directories name in root dir.</returns>
        public string[] Full_Dir_Browse(string dir = "")
        {
            // null is treated as the root, "".
            dir = String.IsNullOrEmpty(dir) ? "" : dir;

            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            try
            {
                // This request carries one zero byte before the directory string.
                if (!SendBytes(CreateCode((uint)Code.dir_browse, dir, new byte[] { 0 })))
                    throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            List<string> list = new();

            try
            {
                bool end = false;
                do
                {
                    byte[] bytes = ReceiveBytes(1);
                    switch (bytes[0])
                    {
                        //Error
                        case 0:
                            // An error flag returns null rather than a partial list.
                            list = null;
                            end = true;
                            break;
                        case 1:
                            string res = enc.GetString(ReceiveBytes(BitConverter.ToUInt32(ReceiveBytes(4))));
                            // ".", ".." and "error" entries are skipped. The others are prefixed
                            // with dir and "/" unless dir is the root.
                            if (res != "." && res != ".." && res != "error")
                            {
                                if (dir == "") list.Add(res);
                                else list.Add(dir + "/" + res);
                            }
                            // Every entry is followed by a 0 terminator byte.
                            bytes = ReceiveBytes(1);
                            if (bytes[0] != 0) throw new ArgumentException("Wrong get end line.");
                            break;
                        case 255:
                            end = true;
                            break;
                        default:
                            list = null;
                            ReceiveBytes();
                            end = true;
                            break;
                    }
                }
                while (!end);
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
            return list?.ToArray();
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform time operations.
        /// The method waits for a response from the server and returns a System.DateTime structure containing the server time.
        /// </summary>
        /// <returns>System.DateTime.</returns>
        public DateTime Full_Server_Time()
        {
            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            try
            {
                if (!SendBytes(CreateCode((uint)Code.server_time)))
                    throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            int year, mon, day, hou, min, sec;

            try
            {
                var arr = ReceiveBytes(2);
                // The year is read as two little-endian bytes regardless of host order, e.g. D0 07
                // gives 2000.
                year = (arr[0] | (arr[1] << 8));
                mon = ReceiveBytes(1)[0];
                day = ReceiveBytes(1)[0];
                hou = ReceiveBytes(1)[0];
                min = ReceiveBytes(1)[0];
                sec = ReceiveBytes(1)[0];
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
            // Out-of-range fields throw here, after the connection has already been closed and the
            // status set.
            return new DateTime(year, mon, day, hou, min, sec);
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform string operations.
        /// The method waits for a response from the server and returns an UNICODE string containing the version numbers.
        /// </summary>
        /// <returns>Server version string.</returns>
        public string Full_Version()
        {
            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            try
            {
                if (!SendBytes(CreateCode((uint)Code.version)))
                    throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            string ver;
            try
            {
                // The version is sent as a 4-byte length, the string, then a 0 terminator.
                ver = enc.GetString(ReceiveBytes(BitConverter.ToUInt32(ReceiveBytes(4))));
                if (ReceiveBytes(1)[0] != 0) throw new ArgumentException("Wrong get end line.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
            return ver;
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform keep alive operations.
        /// The method sends Code.keep_alive.
        /// </summary>
        public void Full_Keep_Alive()
        {
            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            try
            {
                // Keep-alive expects no reply, so nothing is read.
                if (!SendBytes(CreateCode((uint)Code.keep_alive)))
                    throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
        }

        /// <summary>
        /// Creates a client, sends a request structure used to perform Passport pull from server operations.
        /// </summary>
        /// <param name="file">Path to downloading file.</param>
        /// <returns></returns>
        public Pasport Full_Pasp_Download(string file)
        {
            if (String.IsNullOrEmpty(file)) throw new ArgumentException("Path to file can't be null or empty.");
            bool Open = false;

            try { Open = My_Connect(); }
            catch (InvalidOperationException)
            {
                My_Close(Open);
                throw;
            }

            try
            {
                if (!SendBytes(CreateCode((uint)Code.pasp_download, file))) throw new IOException("Can't send bytes to server.");
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            Pasport classPasp = new();
            List<byte> arr = new();

            try
            {
                // The reply is a flag byte. If it is 1, 16 more bytes follow, and if the last of
                // those is 1, another 1512 follow, for at most 1529 bytes in all. Shorter replies
                // are stored as received.
                arr.AddRange(ReceiveBytes(1));
                if (arr.Count == 1 && arr[0] == 1)
                {
                    arr.AddRange(ReceiveBytes(16));
                    if (arr.Count == 17 && arr[16] == 1) arr.AddRange(ReceiveBytes(1512));
                }
                classPasp.PaspByte = arr.ToArray();
            }
            catch
            {
                My_Close(Open);
                throw;
            }

            My_Close(Open);
            return classPasp;
        }

        // Public properties
        /// <summary>
        /// 1 phase progress persent in task.
        /// </summary>
        public double Status
        {
            get
            {
                // 0 while idle, 0.01 until the total size is known, then a fraction, e.g. 512 of
                // 2048 gives 0.25. Once the task has completed, the first read returns 1 and
                // resets the status to wait.
                if (stat.stat == NetStatus.Status.wait) return 0;
                else if (stat.stat == NetStatus.Status.in_progress && stat.fullSize == 0) return .01;
                else if (stat.stat == NetStatus.Status.in_progress) return ((double)stat.size / stat.fullSize);
                else
                {
                    stat.stat = NetStatus.Status.wait;
                    stat.fullSize = 0;
                    stat.size = 0;
                    return 1;
                }
            }
        }

        /// <summary>
        /// Server IP adress.
        /// </summary>
        public string Ip
        {
            get { return ip; }
            set
            {
                ip = (IPAddress.TryParse(value, out IPAddress _)) ? value : ip;
            }
        }

        /// <summary>
        /// Client port.
        /// </summary>
        public int Port
        {
            get { return port; }
            set
            {
                // Clamped to 1–65535, e.g. 0 becomes 1 and 70000 becomes 65535.
                port = value < 1 ? 1 : value > 65535 ? 65535 : value;
            }
        }

        /// <summary>
        /// Retry count.
        /// </summary>
        public int RetryCount
        {
            get { return retryCount; }
            set
            {
                // Kept at 1 or more so that every read polls at least once.
                retryCount = value < 1 ? 1 : value;
            }
        }

        /// <summary>
        /// Retry interval secends.
        /// </summary>
        public double RetryInterval
        {
            get { return retryInterval; }
            // Kept at 1 second or more, so sub-second polling is not possible.
            set { retryInterval = value < 1 ? 1 : value; }
        }

        /// <summary>
        /// Code of task
        /// </summary>
        public enum Code : uint
        {
            /// <summary>
            /// Each value is sent as the 4-byte code that leads every request.
            /// </summary>
            version = 0,
            download = 2,
            pasp_download = 4,
            server_time = 8,
            keep_alive = 11,
            download_nh = 21,
            dir_browse = 23,
            /// <summary>
            /// by_name is sent as FF FF FF FF.
            /// </summary>
            by_name = uint.MaxValue,

            TCP_COM_FILE_LIST = 1,
            TCP_COM_PASP_BROWSE = 3,
            TCP_COM_PASP_FIND = 5,
            TCP_COM_PROG_LIST = 6,
            TCP_COM_PROG_DOWNLOAD = 7,
            TCP_COM_DOWNLOAD_USOV = 9,
            TCP_COM_SLIT_HISTORY = 10,
            TCP_COM_VDP_CYCLE = 12,
            TCP_COM_VDP_ACTIVE = 13,
            TCP_COM_VDP_LAST_CYCLE = 14,
            TCP_COM_RMT_WATCHDOG = 15,
            TCP_COM_SET_RMT_WATCHDOG = 16,
            TCP_COM_PRINT_JOB = 17,
            TCP_COM_PASP_FIND2 = 18,
            TCP_COM_PASP_BROWSE2 = 19,
            TCP_COM_ARCH_HISTORY = 20,
            TCP_COM_DOWNLOAD_USOV_NH = 22,
            TCP_COM_VDP_SIM_MED = 24,
            TCP_COM_VDP_FLAGS = 25,
            TCP_COM_USER_FLAGS = 26,
            TCP_COM_USER_MOTD = 27,
            TCP_COM_USER_MAIL = 28,
            TCP_COM_DOWNLOAD_TVSO = 29,
            TCP_COM_PASP_DOWNLOAD_TVSO = 30,
            TCP_COM_PASP_FIND_TVSO = 31,
            TCP_COM_PASP_BROWSE_TVSO = 32,
            TCP_COM_KORPUS_CYCLE = 33,
            TCP_COM_KORPUS_LAST_CYCLE = 34,
            TCP_COM_DOWNLOAD_FDAN = 35,
            TCP_COM_CLIENT_VERSION = 36,
            TCP_COM_MEASURE_ID = 37,
            TCP_COM_READ_VDP_CONFIG = 38,
            TCP_COM_WRITE_VDP_CONFIG = 39,
            TCP_COM_READ_TVSO_CONFIG = 40,
            TCP_COM_DELETE_VDP_CONFIG = 41,
            TCP_COM_GET_PLAV_PERSONAL = 42,
            TCP_COM_GET_SERVER_INFO = 43,
            TCP_COM_CTRL_SPLIT = 44,
            TCP_COM_CTRL_SET_TIME = 45,
            TCP_COM_CTRL_END_TC = 46,
            TCP_COM_CTRL_REMOVE = 47,
            TCP_COM_CTRL_SPOOL = 48,
            TCP_COM_SAVE_PASPORT = 49,
            TCP_COM_SAVE_PASPORT_90 = 50,
            TCP_COM_FIND_TIME_BUGS = 51,
            TCP_COM_UPDATE_PASPORT = 52,
            TCP_COM_GET_PASP_BY_ID = 53,
            TCP_COM_FIND_PASP_BY_TEMP = 54,
            TCP_COM_GET_SPLAV_LIST = 55,
            TCP_COM_GET_FIELD_VAL_LIST = 56,
            TCP_COM_GET_PLAV_LIST_FORM = 57,
            TCP_COM_GET_PASP_BY_PRIV = 58,
            TCP_COM_PRINT_JOB_2 = 59,
            TCP_COM_GET_PASP_BY_NAME = 60,
            TCP_COM_GET_PASP_BY_ID_90 = 61,
            TCP_COM_FIND_PASP_BY_TEMP_90 = 62,
            TCP_COM_GET_PASP_BY_PRIV_90 = 63,
            TCP_COM_GET_PASP_BY_NAME_90 = 64,
            TCP_COM_GET_PLAV_LIST_FORM_90 = 65,
            TCP_COM_CTRL_SPLIT_DB = 66,
            TCP_COM_CTRL_SET_TIME_DB = 67,
            TCP_COM_CTRL_REMOVE_DB = 68,
            TCP_COM_UPDATE_STAT = 69,
            TCP_COM_GET_CUR_PARAMS_ARR = 70,
            TCP_COM_GET_CUR_PARAMS = 71,
            TCP_COM_GET_CUR_PARAMS_ARR_5 = 72,
            TCP_COM_GET_CUR_PARAMS_5 = 73,
            TCP_COM_FIX_DB_CYCLE = 74
        }
    }
}
