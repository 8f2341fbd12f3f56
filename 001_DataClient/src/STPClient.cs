/*
 * Keeps a list of data servers with one selected by index, loads them from a JSON config file, and
 * downloads per-day data from the selected server. Both constructors call Config, which passes
 * each config entry through AddServer or ChangeServerByName, so those entries get the same
 * validation as later calls. Config then builds the list of furnace ids and hands them to
 * Configuration.InitAnalogList. A server's id is its position in the list, and adding or removing
 * a server moves the selection back to the first one. GetTechCycles and GetAnalogs read the
 * selected server's ip and port and request one calendar day at a time across the asked span.
 */
namespace DataClient
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using NLog;
    using LogLevel = NLog.LogLevel;
    using Logger = NLog.Logger;
    using Newtonsoft.Json;
    using DataClient.Struct;
    using Newtonsoft.Json.Linq;

    public class STPClient
    {
        private Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Resolved against the working directory when the instance is created; the second
        /// constructor overwrites it before Config runs.
        /// </summary>
        private string confDir = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Config");
        /// <summary>
        /// A server's id is its index here, so removing one shifts the id of every server after it
        /// down by one.
        /// </summary>
        private List<server> servers = new List<server>();
        /// <summary>
        /// Replaced by Config with the result of Configuration.InitAnalogList, which receives the
        /// ids from vdpList.
        /// </summary>
        private Dictionary<int, Struct.ConfAnalog[]> confAnalog = new Dictionary<int, Struct.ConfAnalog[]>();
        /// <summary>
        /// Pairs of id and label built by Config: ids 0 to 48 and 91 to 94, 53 entries in all.
        /// </summary>
        private List<(int,string)> vdpList = new List<(int, string)>();

        /// <summary>
        /// -1 means no server is selected; both download methods return an empty array in that
        /// state.
        /// </summary>
        private int serverDefault = -1;
        
        /// <summary>
        /// Return or set server, use to connect
        /// </summary>
        public int UseServer
        {
            // Clamps instead of rejecting. With 3 servers, 5 becomes 2 and -4 becomes 0; with no
            // servers any value gives -1.
            set => serverDefault = (servers.Count == 0 ? -1 : (value >= 0 ? (value < servers.Count ? value : servers.Count - 1) : 0));
            get => serverDefault;
        }
        /// <summary>
        /// Return list servers
        /// </summary>
        public server[] ListServers => servers.ToArray();

        /// <summary>
        /// Return id server by server name
        /// </summary>
        /// <param name="name">server name</param>
        /// <returns>id server</returns>
        public int GetServerIdByName(string name) => servers.FindIndex(x=>x.name == name);
        /// <summary>
        /// Return server name by id server
        /// </summary>
        /// <param name="id">id server</param>
        /// <returns>server name</returns>
        public string GetServerNameById(int id) => (id < servers.Count) && (id >= 0) ? servers[id].name : null;
        /// <summary>
        /// Check variables and return result
        /// </summary>
        private bool CheckDataServer(ref string ip, ref int port, ref string dir)
        {
            // Checks run in order and stop at the first failure, each logging its own warning.
            // IPAddress.TryParse accepts IPv4 or IPv6 text, not host names, and the directory must
            // exist on this machine at the time of the call.
            if (!IPAddress.TryParse(ip, out _))
            {
                log.Warn("Ip address incorrect: " + ip + " .");
                return false;
            }
            // Valid TCP port range; 0 and negatives fail, so the -1 fallback that Config uses for
            // a missing port is rejected here.
            if (port < 1 || port > 65535)
            {
                log.Warn("Port incorrect: " + port + ".");
                return false;
            }
            if (!System.IO.Directory.Exists(dir))
            {
                log.Warn("Directory incorrect or not exist: " + dir + " .");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Add new server
        /// </summary>
        /// <returns>true - ok; false - wrong data(see log).</returns>
        public bool AddServer(string name, string ip, int port, string dir)
        {
            // Data is validated before the name, so an entry with bad data is reported as bad data
            // even if its name is also empty or taken.
            if (!CheckDataServer(ref ip, ref port, ref dir)) 
            {
                log.Warn("Server not added: Data incorrect.");
                return false; 
            }
            if (String.IsNullOrEmpty(name))
            {
                log.Warn("Server not added: Incorrect name server.");
                return false;
            }
            // Names are compared with ==, which is ordinal and case-sensitive, so "A" and "a"
            // count as different servers.
            if (servers.FindIndex(x => x.name == name) != -1)
            {
                log.Warn("Server not added: Server with this name exist.");
                return false;
            }
            
            servers.Add(new server(name, ip, port, dir));
            // Resets the selection to the first server after every add, so a selection made
            // earlier is lost.
            UseServer = 0;
            log.Trace("Server (name=" + name + ";ip=" + ip + ";port=" + port + ";dir=" + dir + ") added.");
            return true;
        }
        
        /// <summary>
        /// Change server data
        /// </summary>
        /// <returns>true - ok; false - data not changed.</returns>
        public bool ChangeServerById(int id, string name, string ip, int port, string dir)
        {
            // The id is checked before the data; on success the current selection is left as it
            // was.
            if ((servers.Count == 0 || id >= servers.Count) || id < 0)
            {
                log.Warn("Server not changed: Id incorrect.");
                return false; 
            }
            if (!CheckDataServer(ref ip, ref port, ref dir))
            {
                log.Warn("Server not changed: Data incorrect.");
                return false;
            }
            // Keeping the server's own name is allowed; only a name held by a different server is
            // refused. Example: with A at id 0 and B at id 1, renaming id 1 to A fails, while
            // renaming it to B or C succeeds.
            int idFromName = servers.FindIndex(x => x.name == name);
            if (String.IsNullOrEmpty(name) || ((idFromName != -1) && (idFromName != id)))
            {
                log.Warn("Server not changed: Name incorrect.");
                return false;
            }
            
            log.Trace("Server id=" + id + " changed: name=" + name + ";ip=" + ip + ";port=" + port + ";dir=" + dir + ";.");
            // The whole struct is replaced, since server is a value type stored in the list.
            servers[id] = new server(name, ip, port, dir);
            return true;
        }
        
        /// <summary>
        /// Change server data
        /// </summary>
        /// <returns>true - ok; false - data not changed.</returns>
        public bool ChangeServerByName(string name, string ip, int port, string dir)
        {
            // The same name both finds and overwrites the entry, so this overload can change ip,
            // port and dir but never rename.
            int id = servers.FindIndex(x => x.name == name);
            if (id == -1)
            {
                log.Warn("Server not changed: Name incorrect or server not exist.");
                return false;
            }
            return ChangeServerById(id, name, ip, port, dir);
        }
        
        /// <summary>
        /// Remove server
        /// </summary>
        /// <returns>true - ok; false - not removed.</returns>
        public bool RemoveServerById(int id)
        {
            if ((servers.Count == 0 || id >= servers.Count) || id < 0)
            {
                log.Warn("Server not removed: Id incorrect or list server are empty.");
                return false;
            }
            
            log.Trace("Server id=" + id + ";name=" + servers[id].name + ";ip=" + servers[id].ip + ";port=" + servers[id].port + ";dir=" + servers[id].dir +"; removed.");
            servers.RemoveAt(id);
            // Selection returns to the first server, or to -1 through the UseServer setter when
            // the list is now empty.
            UseServer = 0;


            return true;
        }

        /// <summary>
        /// Remove server
        /// </summary>
        /// <returns>true - ok; false - not removed.</returns>
        public bool RemoveServerByName(string name)
        {
            int id = servers.FindIndex(x => x.name == name);
            if (id == -1)
            {
                log.Warn("Server not removed: Name incorrect or server not exist.");
                return false;
            }
            return RemoveServerById(id);
        }

        /// <summary>
        /// Configuration
        /// </summary>
        private void Config()
        {
            // The file is always config.json inside confDir.
            string fullConfigName = System.IO.Path.Combine(confDir, "config.json");
            string fileConfigData;
            try
            {
                fileConfigData = System.IO.File.ReadAllText(fullConfigName);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Can't read config file from " + confDir + ".");
                return;
            }

            dynamic jsonConfig = null;
            try
            {
                // DeserializeObject without a target type returns a JToken tree, which the JToken
                // cast and the string indexers below rely on; a JSON error is only logged and
                // leaves jsonConfig null.
                jsonConfig = (dynamic)JsonConvert.DeserializeObject(fileConfigData);
            }
            catch (JsonException ex)
            {
                log.Warn(ex, "Can't parse config file from " + confDir + ".");
            }
            // A missing file returns early. An empty or malformed file or a missing "servers"
            // array adds no server, and the furnace list and the analog settings still load.
            if (jsonConfig == null || !((JToken)jsonConfig).HasValues || jsonConfig["servers"] == null || (jsonConfig["servers"].Type != JTokenType.Array))
            {
                log.Warn("Doesn't exist \"servers\" object in config file.");
            }
            else
            {
                int cntr = -1;
                // Entries are applied in file order, so a later entry whose name was already added
                // updates that server through ChangeServerByName instead of being refused as a
                // duplicate.
                foreach (dynamic one in jsonConfig["servers"])
                {
                    // Zero-based position in the array, used only in the log message.
                    cntr++;
                    // Each field that is missing or has the wrong JSON type gets a fallback value.
                    // The fallbacks for ip, port and dir then fail validation, so that entry is
                    // skipped.
                    string name = ((one["name"]?.Type == JTokenType.String) ? (string)one["name"] : "default");
                    string ip = ((one["ip"]?.Type == JTokenType.String) ? (string)one["ip"] : "");
                    int port = ((one["port"]?.Type == JTokenType.Integer) ? (int)one["port"] : -1);
                    string dir = ((one["dir"]?.Type == JTokenType.String) ? (string)one["dir"] : "");
                    bool res = false;
                    if (GetServerIdByName(name) == -1)
                        res = AddServer(name, ip, port, dir);
                    else
                        res = ChangeServerByName(name, ip, port, dir);
                    if (!res)
                        log.Trace("Can't add or change server #" + cntr + " from conf file.");
                }
            }

            // Id 0 gets a fixed label; the others get "Печь " plus a two-digit number, so 7 gives
            // "Печь 07".
            for (int i = 0; i < 49; i++)
                vdpList.Add((i, (i==0) ? "Общие" : "Печь " + i.ToString("D2")));
            // Ids 91 to 94 use the same format, for example "Печь 91".
            for (int i = 91; i < 95; i++)
                vdpList.Add((i, "Печь " + i.ToString("D2")));

            // Only the ids are passed on; InitAnalogList is given the "analog" subdirectory of
            // confDir.
            List<int> analogs = new List<int>();
            foreach (var vdp in vdpList)
                analogs.Add(vdp.Item1);
            confAnalog = Configuration.InitAnalogList(System.IO.Path.Combine(confDir, "analog"), analogs.ToArray());
        }
        /// <summary>
        /// Uses the Config folder under the working directory.
        /// </summary>
        public STPClient()
        {
            log.Trace("Create instance class.");
            Config();
        }
        public STPClient(string confDir)
        {
            log.Trace("Create instance class with dir:" + confDir + ".");
            // Must come before Config, because the field initializer has already set confDir to
            // the default path.
            this.confDir = confDir;
            Config();

        }

        /// <summary>
        /// The cycles that start in the span, from the selected server's tech-cycle file of each day.
        /// </summary>
        public TechCycle[] GetTechCycles(int vdp, DateTime tS, DateTime tE)
        {
            List<TechCycle> ret = new List<TechCycle>();
            // Nothing is downloaded when no server is selected.
            if (serverDefault == -1)
                return ret.ToArray();
            NETClient net = new NETClient(servers[serverDefault].ip, servers[serverDefault].port);
            // Whole calendar days are downloaded one at a time from tS.Date to tE.Date inclusive,
            // and a cycle is kept only if its start lies in [tS, tE]. Example: tS on the 10th at
            // 22:00 and tE on the 11th at 02:00 fetch two days and keep the cycles that start
            // between those times.
            for (DateTime day = tS.Date; day <= tE.Date; day = day.AddDays(1))
                foreach (TechCycle tc in ByteConverter.BytesToTechcycles(net.Full_Download(day, vdp, 3)))
                    if (tc.start >= tS && tc.start <= tE)
                        ret.Add(tc);
            return ret.ToArray();
        }
        public Analog[] GetAnalogs(int vdp, DateTime tS, DateTime tE)
        {
            List<Analog> ret = new List<Analog>();
            // No server is selected (UseServer is -1) when none is configured.
            if (serverDefault == -1)
                return ret.ToArray();
            // Connect is called once, and this one connection object is shared by every day's
            // task; a failed connect returns an empty array.
            NETClient net = new NETClient(servers[serverDefault].ip, servers[serverDefault].port);
            if (!net.Connect())
                return Array.Empty<Analog>();
            List<Task<byte[]>> tasks = new List<Task<byte[]>>();

            // One task is created for each calendar day from tS's date to tE's date inclusive, and
            // all are started without waiting for one another.
            for (DateTime tmpDate = new DateTime(tS.Year, tS.Month, tS.Day); tmpDate <= tE.Date; tmpDate = tmpDate.AddDays(1))
            {
                // This copy is needed because a lambda inside a for loop captures the single
                // shared loop variable, so without it every task could read a later date.
                DateTime day = tmpDate;
                Task<byte[]> task = new Task<byte[]>(() => net.Full_Download(day, vdp, 1));
                task.Start();
                tasks.Add(task);
            }
            // Polls until every task has completed, removing finished ones; the i-- keeps the
            // index on the element that moved into the removed slot.
            while (tasks.Count > 0)
            {
                for (int i = 0; i < tasks.Count; i++)
                    if (tasks[i].IsCompleted)
                    {
                        tasks.RemoveAt(i--);
                    }
            }

            return ret.ToArray();
        }

    }
}
