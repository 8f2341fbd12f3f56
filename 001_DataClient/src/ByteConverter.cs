/*
 * Turns raw byte buffers into tech-cycle records and timestamped analog samples. BytesToTechcycles
 * splits a buffer on newline bytes and passes each line to BytesToTechcycle, which reads
 * tab-separated fields in code page 866: an index or "00" end marker, a hh:mm:ss time that is only
 * validated, and a Unix-seconds start time converted to local time. BytesToTimeLine walks a tagged
 * byte stream in which marker bytes 251, 252, 254 and 255 set, emit or advance a half-second
 * counter, and any other byte is a channel index followed by its value.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DataClient
{
    /// <summary>
    /// Useful metods for load structure from buffer.
    /// </summary>
    public static class ByteConverter
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Parse big chunk of data for Techcycles.
        /// </summary>
        /// <param name="arr">Buffer.</param>
        /// <returns>Techcycles array.</returns>
        public static Struct.TechCycle[] BytesToTechcycles(byte[] arr)
        {
            List<Struct.TechCycle> list = new List<Struct.TechCycle>();
            try
            {
                List<byte> small = new List<byte>();
                for (int i = 0; i < arr.Length; i++)
                {
                    // Bytes after the last '\n' are never parsed, so the buffer must end with a
                    // newline for its last line to count; an empty line still reaches
                    // BytesToTechcycle and throws there because no tab is found.
                    if (arr[i] == '\n')
                    {
                        list.Add(BytesToTechcycle(small.ToArray()));
                        small.Clear();
                    }
                    else small.Add(arr[i]);
                }
            }
            catch { throw; }
            return list.ToArray();
        }

        /// <summary>
        /// Parse buffer for TechCycle
        /// </summary>
        /// <param name="arr">Buffer.</param>
        /// <returns>TechCycle.</returns>
        public static Struct.TechCycle BytesToTechcycle(byte[] arr)
        {
            // Code page 866 can only be fetched after the code-pages provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding enc = Encoding.GetEncoding(866);
            ArgumentException ex1 = new ArgumentException("Wrong structure in byte array.");
            int fld = 0; // Номер поля.

            List<byte> tmp = new List<byte>();
            Struct.TechCycle tc = new Struct.TechCycle();

            try
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    if (arr[i] == '\t')
                    {
                        // fld counts the tabs seen so far; exactly two are accepted, and a third
                        // tab falls into the default branch and throws.
                        switch (fld)
                        {
                            case 0:
                                string ci = enc.GetString(tmp.ToArray());
                                // "00" marks a manual end of cycle; other numeric text is
                                // truncated to sbyte, so "130" becomes -126, and non-numeric text
                                // leaves index at its default.
                                if (ci == "00") tc.Operation = Struct.TechCycle.Oper.end_cycle_manual;
                                else if (Int32.TryParse(ci, out int cii)) tc.index = (sbyte)cii;
                                tmp.Clear();
                                fld++;
                                break;
                            case 1:
                                string ct = enc.GetString(tmp.ToArray());
                                Regex rUsov = new Regex(@"^([0-1]\d{1}|[2][0-3]):([0-5]\d{1}):([0-5]\d{1})$");
                                // The time field is only checked against 00:00:00 to 23:59:59 and
                                // then dropped; for example, "24:00:00" throws.
                                if (!rUsov.IsMatch(ct)) throw ex1;

                                tmp.Clear();
                                fld++;
                                break;
                            default:
                                throw ex1;
                        }
                    }
                    else tmp.Add(arr[i]);
                }
                // Fewer than two tabs throws here; the bytes left in tmp form the third field.
                if (fld != 2) throw ex1;
                string cts = enc.GetString(tmp.ToArray());
                if (!Int32.TryParse(cts, out int ctn)) throw ex1;
                // For example, "3600" gives 01:00 UTC on 1 January 1970, which is then shifted to
                // local time.
                tc.start = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(ctn).ToLocalTime();
                return tc;
            }
            catch { throw; }
        }

        /// <summary>
        /// Parse raw bytes AD-file to correct struct AD-data (Time + Analog[]).
        /// </summary>
        /// <param name="arr">Raw byte array.</param>
        /// <param name="date">Date of first cycle. Must be AD-file name.</param>
        /// <returns>AD-data (Time + Analog[]).</returns>
        public static (DateTime, byte?[])[] BytesToTimeLine(byte[] arr, DateTime date)
        {
            List<(DateTime, byte?[])> result = new List<(DateTime, byte?[])>();
            List<byte?> bytes = new List<byte?>();

            // Only the calendar date is kept; rows are placed relative to its midnight.
            DateTime preDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            int cur = 0;
            // The counter is in half-seconds, so time 7 stamps a row 3.5 seconds after midnight.
            int time = 0;

            try
            {
                while (cur < arr.Length)
                {
                    switch (arr[cur])
                    {
                        case 251: // и устанавливается значение wrz_
                            // Marker 251 loads an absolute counter from the next four bytes.
                            time = (BitConverter.ToInt32(arr, ++cur));
                            cur += 4;
                            break;
                        case 252: // и выводится запись из файла в виде 

                            // Marker 252 clears every channel, emits a row at the counter plus
                            // one, then loads a new counter; with time 10 the row is at 5.5
                            // seconds.
                            for (int i = 0; i < bytes.Count; i++) bytes[i] = null;

                            result.Add((preDate.AddSeconds(++time / 2.0), bytes.ToArray()));
                            time = (BitConverter.ToInt32(arr, ++cur));
                            cur += 4;
                            break;
                        case 254:
                            // Marker 254 adds a signed 16-bit offset to the counter.
                            time += BitConverter.ToInt16(arr, ++cur);
                            cur += 2;
                            break;
                        case 255: // и соответственно wrz_++

                            // Marker 255 emits a copy of the current channel values, then steps
                            // one half-second; values persist into later rows until a 252 clears
                            // them.
                            result.Add((preDate.AddSeconds(time / 2.0), bytes.ToArray()));
                            cur++;
                            time++;
                            break;
                        default: // в виде код_байта - значение_байта - код_байта2 - значение_байта2 и т.д.
                            while (bytes.Count <= arr[cur]) bytes.Add(null);
                            bytes[arr[cur]] = arr[cur + 1];
                            cur += 2;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A record cut short at the end of the buffer throws; the rows collected so far
                // are returned instead of failing.
                log.Warn(e, "Error in structure AD file.");
                return result.ToArray();
            }

            return result.ToArray();
        }
    }
}
