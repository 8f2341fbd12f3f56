/*
 * Parses raw day files into typed records. IshData and TechCycle read tab-separated text lines
 * decoded with code page 866, and ProtectData reads binary blocks of a timestamp followed by
 * id/value pairs. GetADByteMatrix turns a marker-driven byte stream into time-stamped byte
 * snapshots, which AnalogDiscret then maps into per-signal series using AnalogsMatrix and
 * DiscretsMatrix for the vdp. Each parser catches any exception, writes it to the console and
 * returns the records parsed so far, so a malformed file yields a partial result instead of an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DataClients
{
    /// <summary>
    /// Класс Конвертации входных данных байт[] в необходимые форматы + парсинг из них данных
    /// </summary>
    public static class STPConverter
    {
        /// <summary>
        /// Работа с данными работы АПКСИ 
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static IshData[] IshData(byte[] arr)
        {
            List<IshData> ishDatas = new List<IshData>();

            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                string val = Encoding.GetEncoding(866).GetString(arr);

                // Field 0 is ignored and field 1 is a Unix time shared by every item on the line;
                // lines with fewer than three fields, such as the empty text after a final
                // newline, are skipped.
                foreach (string line in val.Split('\n'))
                {
                    string[] strs = line.Split('\t');

                    if (strs.Length >= 3)
                    {
                        // A non-numeric time or id throws and ends parsing of the whole file,
                        // keeping the items already added.
                        DateTime time = Converter.ConvertUnixTimeToDateTime(int.Parse(strs[1]));

                        for (int i = 2; i < strs.Length; i++)
                        {
                            if (String.IsNullOrEmpty(strs[i]))
                                continue;

                            // An item is "id word word..."; "x\t1000\t5 on ready" gives id 5 with
                            // value "on ready" at Unix time 1000.
                            string[] data = strs[i].Split(' ');

                            IshData ishData = new IshData() { time = time, id = Convert.ToUInt16(data[0]) };

                            string value = "";

                            for (int j = 1; j < data.Length; j++)
                            {
                                if (j < (data.Length - 1))
                                    value += (data[j] + " ");
                                else
                                    value += data[j];
                            }

                            ishData.value = value;
                            ishDatas.Add(ishData);
                        }
                    }
                }

                return ishDatas.ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                return ishDatas.ToArray();
            }
        }

        /// <summary>
        /// Работа с данными Цикла технологических операций
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static TechCycle[] TechCycle(byte[] arr)
        {
            List<TechCycle> techCycles = new List<TechCycle>();

            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                string val = Encoding.GetEncoding(866).GetString(arr);

                foreach (string line in val.Split('\n'))
                {
                    string[] strs = line.Split('\t');

                    // Only lines with exactly three fields count; field 1 is not used.
                    if (strs.Length == 3)
                    {
                        TechCycle cycle = new TechCycle();
                        // The operation code keeps only its low 16 bits, so 0x10003 becomes
                        // operation 3.
                        cycle.index = (TechCycle.Operation)(uint.Parse(strs[0]) & (ushort.MaxValue));
                        cycle.start = Converter.ConvertUnixTimeToDateTime(int.Parse(strs[2]));

                        // Each new cycle sets the end of the one before it, so only the final
                        // cycle is left without an end.
                        if (techCycles.Count > 0)
                            techCycles[techCycles.Count - 1].end = cycle.start;

                        techCycles.Add(cycle);
                    }
                }

                return techCycles.ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                return techCycles.ToArray();
            }
        }

        /// <summary>
        /// Работа с данными опроса связи
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static Protect[] ProtectData(byte[] arr)
        {
            List<Protect> protects = new List<Protect>();

            try
            {
                int ptr = 0;
                DateTime stamp;
                while (ptr < arr.Length)
                {
                    // A 4-byte field is read only when at least one more byte follows it, so a
                    // header at the very end of the data is not read.
                    if ((ptr + 4) >= arr.Length)
                        break;

                    stamp = Converter.ConvertUnixTimeToDateTime(BitConverter.ToInt32(arr, ptr));
                    ptr += 4;

                    if ((ptr + 4) >= arr.Length)
                        break;

                    // The second 4-byte field is divided by one million and added as milliseconds,
                    // which means it is read as nanoseconds.
                    stamp = stamp.AddMilliseconds((BitConverter.ToInt32(arr, ptr) / 1000000.0));
                    ptr += 4;

                    while (ptr < arr.Length)
                    {
                        // 0xFF ends the block's list of id/value byte pairs; bytes 03 01 07 00 FF
                        // give (3,1) and (7,0), both with the block's timestamp.
                        if (arr[ptr] == 0xFF)
                        {
                            ptr++;
                            break;
                        }

                        int id = arr[ptr];
                        ptr++;

                        if (ptr >= arr.Length) break;

                        int value = arr[ptr];
                        ptr++;

                        protects.Add(new Protect() { time = stamp, id = id, value = value });
                    }
                }


                return protects.ToArray();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                return protects.ToArray();
            }
        }

        /// <summary>
        /// Формирование полного архива аналог и дискрет
        /// </summary>
        /// <param name="adBytes"></param>
        /// <param name="vdp"></param>
        /// <returns></returns>
        public static ADresult AnalogDiscret(List<ByteMatrix> adBytes, int vdp)
        {
            ADresult result = new ADresult();

            try
            {
                // Each analog signal takes two bytes at byteId[0] and byteId[1] from each
                // snapshot; the value is null when the snapshot is too short to hold them.
                foreach (var am in new AnalogsMatrix(vdp).matrix)
                {
                    var temp = new List<Tuple<DateTime, Double?>>();

                    foreach (var item in adBytes)
                    {
                        byte?[] byteVal = new byte?[2];

                        for (int i = 0; i < 2; i++)
                            byteVal[i] = item.matrix.Length > am.Value.byteId[i] ? item.matrix[am.Value.byteId[i]] : null;

                        // The bytes are combined in BitConverter order into an Int16 and scaled by
                        // mul; 0x10,0x00 gives 16, and with mul 0.5 gives 8.
                        Double? val = byteVal[0].HasValue && byteVal[1].HasValue ? (Double?)(BitConverter.ToInt16(new byte[] { byteVal[0].Value, byteVal[1].Value }, 0) * am.Value.mul) : null;

                        //стандартное сравнение
                        val = val.HasValue ? ((val.Value < am.Value.min) ? am.Value.min : (val.Value > am.Value.max) ? am.Value.max : val) : null;

                        var temp2 = new Tuple<DateTime, Double?>(item.time, val);

                        // When the new value equals the two values before it, the middle one is
                        // removed; a run 1,1,1,1 is stored as two points, the first and the
                        // latest, keeping the run's start and end times.
                        if (temp.Count > 1)
                            if ((temp[temp.Count - 1].Item2 == temp2.Item2) && (temp[temp.Count - 2].Item2 == temp2.Item2))
                                temp.RemoveAt(temp.Count - 1);

                        temp.Add(temp2);
                    }

                    result.an.Add(am.Key, temp.ToArray());
                }

                foreach (var di in new DiscretsMatrix(vdp).matrix)
                {
                    var temp = new List<Tuple<DateTime, Boolean?>>();

                    foreach (var item in adBytes)
                    {
                        // A discrete is bit bitId of byte byteId, inverted when invert is set; for
                        // byte 0x04 and bit 2 the value is true.
                        Boolean? val = ((item.matrix.Length > di.Value.byteId) && (item.matrix[di.Value.byteId].HasValue) ? (Boolean?)((((int?)item.matrix[di.Value.byteId] & (1 << di.Value.bitId)) != 0)) : null);
                        val = val.HasValue ? (!di.Value.invert ? val : !val) : null;

                        var temp2 = new Tuple<DateTime, Boolean?>(item.time, val);

                        // Only changes are kept, so F,F,T,T is stored as the first F and the first
                        // T.
                        if (temp.Count > 0)
                            if (temp[temp.Count - 1].Item2 == temp2.Item2)
                                continue;

                        temp.Add(temp2);
                    }

                    result.di.Add(di.Key, temp.ToArray());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Предподготовка данных для формирование полного архива аналог и дискрет
        /// </summary>
        /// <param name="time"></param>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static List<ByteMatrix> GetADByteMatrix(DateTime time, byte[] arr)
        {
            List<ByteMatrix> ads = new List<ByteMatrix>();

            List<byte?> matrix = new List<byte?>();
            // Snapshot times are offsets from midnight of the given day.
            DateTime day = new DateTime(time.Year, time.Month, time.Day, 0, 0, 0);

            int stamp = 0;

            int ptr = 0;
            try
            {
                // Stamps count half-seconds: 7201 becomes 3600.5 s past midnight; bytes 0xFB to
                // 0xFF are markers, and any other byte is an index followed by its value.
                while (ptr < arr.Length)
                {
                    byte b = arr[ptr];
                    ptr++;

                    switch (b)
                    {
                        case 0xFB:
                            stamp = BitConverter.ToInt32(arr, ptr);
                            ptr += 4;
                            break;
                        case 0xFC:
                            // The matrix is cleared before this snapshot is added, so it is stored
                            // with no values; the stamp is then reloaded from the next four bytes.
                            matrix = new List<byte?>();

                            ads.Add(new ByteMatrix() { time = day.AddSeconds((stamp + 1) / 2.0), matrix = matrix.ToArray() });

                            stamp = BitConverter.ToInt32(arr, ptr);
                            ptr += 4;
                            break;
                        case 0xFE:
                            // Adds a signed 16-bit offset, in half-seconds, to the current stamp.
                            stamp += BitConverter.ToInt16(arr, ptr);
                            ptr += 2;
                            break;
                        case 0xFF:
                            // Emits a copy of the current values, which persist between 0xFF
                            // markers, and then advances the stamp by half a second.
                            ads.Add(new ByteMatrix() { time = day.AddSeconds(stamp / 2.0), matrix = matrix.ToArray() });

                            stamp += 1;
                            break;
                        default:
                            int id = Convert.ToInt32(b);

                            // The list is padded with nulls up to the index, so bytes that have
                            // not been written stay null in the snapshots.
                            while (matrix.Count <= id)
                                matrix.Add(null);

                            matrix[id] = arr[ptr];
                            ptr++;
                            break;
                    }
                }

                return ads;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                return ads;
            }
        }
    }
}
