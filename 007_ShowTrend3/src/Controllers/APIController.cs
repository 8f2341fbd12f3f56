/*
 * Exposes JSON endpoints that take a posted object. DirBrowse lists archive directories for a day,
 * Pasport returns one record's fields, TechCycle returns cycle-change points in a time window, and
 * Analog and ListAnalog return signal data and signal lists. Each endpoint builds its own
 * NetClient, reads its arguments from the posted JSON and replies with JSON text through Content.
 * Analog and ListAnalog share a layout: for a unit number from 1 to 48, units 49 and 0 are
 * appended, and signal indexes run across that combined list.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ShowTrend3.Libs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ShowTrend3.Controllers
{
    public class APIController : Controller
    {
        [HttpPost]
        public IActionResult DirBrowse([FromBody]JObject date)
        {
            // Expects "date" as three '-'-separated integers (year, month, day). The same parts
            // are rejoined with '/' to form the remote directory path.
            string[] _dt = date["date"].ToString().Split('-');
            DateTime dt = new DateTime(int.Parse(_dt[0]), int.Parse(_dt[1]), int.Parse(_dt[2]));
            string dt_str = _dt[0] + "/" + _dt[1] + "/" + _dt[2];
            NetClient netClient = new NetClient();
            Queue<string> entry = netClient.DirBrowse(dt_str);
            Queue<string> current = new Queue<string>();
            // The "current" listing is fetched only when the requested day is today. Otherwise
            // current stays empty and the second loop adds nothing.
            if (dt.Year == DateTime.Now.Year && dt.Month == DateTime.Now.Month && dt.Day == DateTime.Now.Day)
                current = netClient.DirBrowse("current");
            JArray fulljson = new JArray();
            while (entry.Count != 0)
            {
                string name_dir = entry.Dequeue();
                // Names with nothing before the first dot, such as ".x", are skipped.
                if (String.IsNullOrEmpty(name_dir.Split('.')[0]))
                    continue;
                // The display name drops the first '-'-separated segment of the part before the
                // first dot and keeps the rest joined by '-'; "a-b-c.d" gives "b-c".
                string nd = name_dir.Split('.')[0];
                string[] nd_arr = nd.Split('-');
                nd = nd_arr[1];
                if (nd_arr.Length > 2)
                    for (int i = 2; i < nd_arr.Length; i++)
                        nd += "-" + nd_arr[i];
                JObject tmp_obj = new JObject
                {
                    { "Dir", dt_str + "/" + name_dir },
                    { "Name", nd }
                };
                fulljson.Add(tmp_obj);
            }
            // Current entries are keyed by the number after their first dot. Sorting puts them in
            // ascending order, whatever order the listing came back in.
            List<int> nums = new List<int>();
            while (current.Count != 0)
            {
                string name_dir = current.Dequeue();
                if (!String.IsNullOrEmpty(name_dir.Split('.')[1]))
                    nums.Add(int.Parse(name_dir.Split('.')[1]));
            }
            nums.Sort();
            for (int i = 0; i < nums.Count; i++)
            {
                JObject tmp_obj = new JObject
                {
                    { "Dir", "current/VDP." + nums[i].ToString().PadLeft(2,'0') },
                    { "Name", "Печь №" + nums[i] }
                };
                fulljson.Add(tmp_obj);
            }

            // The day's directories come first in the array, followed by today's current entries.
            return Content(fulljson.ToString());
        }

        [HttpPost]
        public IActionResult Pasport([FromBody]JObject date)
        {
            NetClient netClient = new NetClient();
            PasportVDP p = netClient.PaspDownload(date["pasport"].ToString());
            JObject jobj = new JObject
            {
                { "have_date", p.HaveDate },
                { "have_pasport", p.HavePasport },
                { "time_start", p.TimeStart.ToString() },
                { "time_end", p.TimeEnd.ToString() }
            };
            if (!p.HavePasport)
                return Content(jobj.ToString());
            jobj.Add("num_plav", p.NPlav);
            jobj.Add("splav", p.Splav);
            jobj.Add("is", p._is);
            jobj.Add("pereplav", p.PrPl);
            jobj.Add("naznachenie", p.Nazn);
            jobj.Add("kategory", p.Kat);
            jobj.Add("zakaz", p.Zakaz);
            jobj.Add("ves_slit", p.VesSlit);
            jobj.Add("kompl", p.Kompl);
            jobj.Add("diam_krist", p.Dkr);
            jobj.Add("diam_electr", p.Diam);
            jobj.Add("num_kontract", p.Nkon);
            jobj.Add("ukazanie", p.Ukaz);
            //Расширенные данные
            jobj.Add("kod_npl", p.KodNPlav.ToString());
            jobj.Add("rm", p.RM);
            jobj.Add("notd", p.Notd.ToString());
            jobj.Add("tin", p.Tin);
            jobj.Add("dzap", p.Dzap);
            jobj.Add("dlog", p.Dlog.ToString());
            jobj.Add("last", p.Last.ToString());
            jobj.Add("dlper", p.Dlper.ToString());
            jobj.Add("izl", p.Izl.ToString());
            jobj.Add("robm", p.Robm.ToString());
            jobj.Add("rizol", p.Rizol.ToString());
            jobj.Add("pos", p.Pos);
            jobj.Add("pril", p.Pril);
            return Content(jobj.ToString());
        }

        /// <summary>
        /// Reads vdp, timeStart and timeEnd as text. If any of them fails to parse, the reply is
        /// the empty array "[]" rather than an error.
        /// </summary>
        public async Task<IActionResult> TechCycle([FromBody]JObject date)
        {
            NetClient netClient = new NetClient();
            int vdp;
            if (!int.TryParse(date["vdp"].ToString(), out vdp)
                || !DateTime.TryParse(date["timeStart"].ToString(), out DateTime timeStart)
                || !DateTime.TryParse(date["timeEnd"].ToString(), out DateTime timeEnd))
                return Content("[]");
            SortedList<DateTime, int> techCycle = await netClient.TechCycle(vdp, timeStart, timeEnd);
            JArray result = new JArray();
            foreach (KeyValuePair<DateTime, int> kv in techCycle)
            {
                // Both ends of the window are inclusive, and points outside it are dropped.
                if (kv.Key < timeStart || kv.Key > timeEnd)
                    continue;
                ShowTrend3.Libs.TechCycle tc = new ShowTrend3.Libs.TechCycle();
                // The cycle code indexes TechCycle's parallel name and colour arrays; a code
                // outside 0–25 throws IndexOutOfRangeException. For example, code 10 gets the
                // colour "255,0,0".
                result.Add(new JObject()
                {
                    { "date", kv.Key.ToString() },
                    { "value", tc.CycleName[kv.Value] },
                    { "color", tc.ConvertColorHexToRGB(tc.CycleColorHex[kv.Value])}
                });
            }
            return Content(result.ToString());
        }

        [HttpPost]
        public async Task<IActionResult> Analog([FromBody] JObject date)
        {
            TempDir.Clear();
            NetClient netClient = new NetClient();
            // Checks token types, not just presence. vdp must be an integer, timeStart and timeEnd
            // must be tokens the JSON reader already parsed as dates, and signals must be an
            // array; otherwise the reply is "[]".
            if (date.Type != JTokenType.Object || date["vdp"].Type != JTokenType.Integer ||
                date["timeStart"].Type != JTokenType.Date || date["timeEnd"].Type != JTokenType.Date ||
                date["signals"].Type != JTokenType.Array)
                return Content("[]");
            // The date tokens are read back as strings and parsed again, and the resulting
            // DateTime values are converted to UTC before being passed to NetClient.
            if (!DateTime.TryParse(date.Value<string>("timeStart"), out DateTime timeStart)
                || !DateTime.TryParse(date.Value<string>("timeEnd"), out DateTime timeEnd))
                return Content("[]");
            // For units 1 to 48 the list becomes requested unit, 49, 0; any other number is
            // queried alone.
            List<int> vdp = new List<int> { date.Value<int>("vdp") };
            if (date.Value<int>("vdp") >= 1 && date.Value<int>("vdp") <= 48)
            {
                vdp.Add(49);
                vdp.Add(0);
            }
            System.Text.StringBuilder res = new System.Text.StringBuilder();
            res.Append("[]");
            // correct is the offset of the current unit in the combined signal numbering: the sum
            // of the analog counts of the units already processed.
            int correct = 0;
            for (int i = 0; i < vdp.Count; i++)
            {
                int analogLength = new AnalogSignals(vdp[i]).analogs.Count;
                List<int> signals = new List<int>();
                // Example: if the first unit has 20 analogs, a requested index 23 is skipped for
                // it (23 ≥ 20) and becomes index 3 of unit 49. Non-integer entries and indexes
                // outside a unit's range are skipped for that unit.
                foreach (var x in date["signals"])
                    if (x.Type == JTokenType.Integer && x.Value<int>() - correct >= 0 && x.Value<int>() - correct < analogLength)
                        signals.Add(x.Value<int>() - correct);
                // Every unit in the list is queried, even when none of the requested signals falls
                // in its range; it then gets an empty index array.
                AnalogSignals analog = await netClient.Analog(vdp[i], timeStart.ToUniversalTime(), timeEnd.ToUniversalTime(), signals.ToArray());
                // Each unit's JSON result is folded into res, which starts as the text "[]".
                CustomConverters.CompareStringBuilder(ref res, analog.ReturnResultJson());
                correct += analogLength;
            }
            return Content(res.ToString());
        }

        [HttpPost]
        public IActionResult ListAnalog([FromBody] JObject date)
        {
            // Uses the same type check as Analog: a request without an integer vdp gets "[]".
            if (date.Type != JTokenType.Object || date["vdp"].Type != JTokenType.Integer)
                return Content("[]");
            System.Text.StringBuilder res = new ShowTrend3.Libs.AnalogSignals(date.Value<int>("vdp")).ReturnListJson();
            // Units are taken in the same order as in Analog (requested, 49, 0), so the positions
            // a client reads from this combined list follow the numbering that Analog's offsets
            // assume.
            if (date.Value<int>("vdp") >= 1 && date.Value<int>("vdp") <= 48)
            {
                CustomConverters.CompareStringBuilder(ref res, new ShowTrend3.Libs.AnalogSignals(49).ReturnListJson());
                CustomConverters.CompareStringBuilder(ref res, new ShowTrend3.Libs.AnalogSignals(0).ReturnListJson());
            }
            return Content(res.ToString());
        }
    }
}
