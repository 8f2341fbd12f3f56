using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DataClient;
using DataClient.Struct;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ShowTrend3.Libs
{
    /// <summary>
    /// The analog list of a furnace (Config/analog: default.json, then the furnace's own file) and
    /// the values of the chosen signals.
    /// </summary>
    public class AnalogSignals
    {
        public readonly List<ConfAnalog> analogs;
        /// <summary>
        /// Chosen signals: indexes in analogs.
        /// </summary>
        public int[] signals = Array.Empty<int>();
        private readonly List<(DateTime date, byte?[] bytes)> rows = new List<(DateTime date, byte?[] bytes)>();

        public AnalogSignals(int vdp)
        {
            string dir = Path.Combine(Directory.GetCurrentDirectory(), "Config", "analog");
            analogs = new List<ConfAnalog>(Configuration.InitAnalogVdp(dir, vdp, Configuration.InitAnalogVdp(dir)));
        }

        public void AddRow(DateTime date, byte?[] bytes) => rows.Add((date, bytes));

        /// <summary>
        /// The bytes at byteId as one little-endian signed integer, times mul plus zero, held
        /// within min and max; null where a byte is missing from the row.
        /// </summary>
        public static double? Value(ConfAnalog analog, byte?[] bytes)
        {
            if (analog.byteId.Length == 0) return null;
            long raw = 0;
            for (int i = 0; i < analog.byteId.Length; i++)
            {
                int id = analog.byteId[i];
                if (id >= bytes.Length || !bytes[id].HasValue) return null;
                raw |= (long)bytes[id].Value << (8 * i);
            }
            int bits = 8 * analog.byteId.Length;
            if (bits < 64 && (raw & (1L << (bits - 1))) != 0) raw -= 1L << bits;
            return Math.Clamp(raw * analog.mul + analog.zero, analog.min, analog.max);
        }

        public StringBuilder ReturnListJson()
        {
            JArray list = new JArray();
            foreach (var analog in analogs)
                list.Add(new JObject { { "name", analog.name }, { "measure", analog.measure } });
            return new StringBuilder(list.ToString(Formatting.None));
        }

        public StringBuilder ReturnResultJson()
        {
            JArray result = new JArray();
            foreach (int s in signals)
            {
                JArray values = new JArray();
                foreach (var (date, bytes) in rows)
                    values.Add(new JObject { { "date", date }, { "value", Value(analogs[s], bytes) } });
                result.Add(new JObject { { "name", analogs[s].name }, { "measure", analogs[s].measure }, { "values", values } });
            }
            return new StringBuilder(result.ToString(Formatting.None));
        }
    }
}
