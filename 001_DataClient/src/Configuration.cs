/*
 * Builds analog channel configuration for each number from JSON files in one directory.
 * InitAnalogList first checks that default.json is readable, folds every file matching
 * *default.json into a base list, then for each distinct number in listVdp applies the files named
 * exactly that number, starting from a copy of the base. Each file can clear the list, delete
 * entries by id, and add or replace entries, and files apply in the order Directory.GetFiles
 * returns them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.IO;

namespace DataClient
{
    public static class Configuration
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static System.Collections.Generic.Dictionary<int, Struct.ConfAnalog[]> InitAnalogList(string confDir, int[] listVdp)
        {
            System.Collections.Generic.Dictionary<int, Struct.ConfAnalog[]> dict = new();

            string defaultPath = Path.Combine(confDir, "default.json");
            Struct.ConfAnalog[] defaultAnalogs;

            try
            {
                // The content is read only to fail early; a missing or unreadable default.json is
                // logged and rethrown.
                File.ReadAllText(defaultPath);
            }
            catch (Exception e)
            {
                log.Error(e, "Can't read config file from " + confDir + ".");
                throw;
            }

            defaultAnalogs = InitAnalogVdp(confDir);

            foreach (var elem in listVdp)
            {
                // Duplicate numbers in listVdp are built only once.
                if (dict.ContainsKey(elem)) continue;
                var newAnalog = InitAnalogVdp(confDir, elem, defaultAnalogs);
                dict.Add(elem, newAnalog);
            }

            return dict;
        }

        public static Struct.ConfAnalog[] InitAnalogVdp(string confDir, int vdp = -1, Struct.ConfAnalog[] analogs = null)
        {
            // The list is a copy, so removals and additions do not change the caller's array.
            if (analogs == null) analogs = Array.Empty<Struct.ConfAnalog>();
            System.Collections.Generic.List<Struct.ConfAnalog> analogList = new(analogs);

            // The wildcard is broad: for 5 it also matches "15.json", so files are filtered below,
            // where "05.json" and "5.json" both pass because their names parse to 5.
            string mask = vdp == -1 ? "*default.json" : "*" + vdp.ToString() + "*.json";
            var files = Directory.GetFiles(confDir, mask);

            foreach (var item in files)
            {
                if (vdp != -1 && (!Int32.TryParse(Path.GetFileNameWithoutExtension(item), out int fileVdp) || fileVdp != vdp)) continue;

                string content;
                try
                {
                    content = File.ReadAllText(item);
                }
                catch (Exception e)
                {
                    log.Warn(e, "Can't read config file from " + confDir + ".");
                    continue;
                }

                // A file whose top-level value is not a JSON object makes this cast throw, and
                // nothing here catches it.
                JObject json = (JObject)JsonConvert.DeserializeObject(content);

                if (!json.HasValues) continue;
                // Within one file, deleteAll runs first, then delete, then add, so a single file
                // can reset and refill the list.
                if (json["deleteAll"]?.Type == JTokenType.Boolean && (bool)json["deleteAll"]) analogList.Clear();

                if (json["delete"]?.Type == JTokenType.Array)
                {
                    foreach (JToken idAnalog in json["delete"])
                    {
                        if (idAnalog.Type == JTokenType.Integer) analogList.RemoveAll(x => x.id == (int)idAnalog);
                    }
                }

                if (json["add"]?.Type == JTokenType.Array)
                {
                    foreach (JToken addAnalog in json["add"])
                    {
                        Struct.ConfAnalog ca = new();
                        // Entries without a non-negative integer id are skipped.
                        if (addAnalog["id"]?.Type != JTokenType.Integer || ((int)addAnalog["id"]) < 0) continue;
                        ca.id = (int)addAnalog["id"];
                        if (addAnalog["name"]?.Type == JTokenType.String) ca.name = (string)addAnalog["name"];
                        if (addAnalog["sname"]?.Type == JTokenType.String) ca.sname = (string)addAnalog["sname"];
                        else ca.sname = ca.name;
                        if (addAnalog["measure"]?.Type == JTokenType.String) ca.measure = (string)addAnalog["measure"];
                        // Integer or float JSON values are accepted; any other type leaves the
                        // field at its default.
                        if (addAnalog["mul"]?.Type == JTokenType.Integer || addAnalog["mul"]?.Type == JTokenType.Float) ca.mul = (float)addAnalog["mul"];
                        if (addAnalog["min"]?.Type == JTokenType.Integer || addAnalog["min"]?.Type == JTokenType.Float) ca.min = (float)addAnalog["min"];
                        if (addAnalog["max"]?.Type == JTokenType.Integer || addAnalog["max"]?.Type == JTokenType.Float) ca.max = (float)addAnalog["max"];
                        if (addAnalog["zero"]?.Type == JTokenType.Integer || addAnalog["zero"]?.Type == JTokenType.Float) ca.zero = (float)addAnalog["zero"];
                        if (addAnalog["logarithm"]?.Type == JTokenType.Boolean) ca.logarithm = (bool)addAnalog["logarithm"];

                        System.Collections.Generic.List<int> list = new();
                        if (addAnalog["byteId"]?.Type == JTokenType.Array)
                        {
                            foreach (var elem in addAnalog["byteId"])
                                if (elem.Type == JTokenType.Integer) list.Add((int)elem);
                        }
                        ca.byteId = list.ToArray();
                        // An entry with the same id is replaced, and the new one moves to the end
                        // of the list.
                        analogList.RemoveAll(x => x.id == ca.id);
                        analogList.Add(ca);
                    }
                }
            }
            return analogList.ToArray();
        }
    }
}
