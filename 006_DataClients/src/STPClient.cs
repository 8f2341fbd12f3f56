/*
 * Fetches and parses a vdp's daily files by combining a local archive (FileClient) with a network
 * server (NetClient). GetFile tries the archive first and sends a download_nh request with the
 * same yyyyMMdd.NNi name only when the archive yields no bytes. The range methods call GetFile
 * once per day and pass the bytes to STPConverter, then filter or stitch the records against the
 * requested start and end. CheckConnection, GetPasport and GetListPasport talk to the server
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading;

namespace DataClients
{
    /// <summary>
    /// Клиент для передачи и конвертации запросов к FileClient и NetClient
    /// </summary>
    public class STPClient
    {
        private NetClient netClient;
        private FileClient fileClient;

        public STPClient()
        {
            netClient = new NetClient();
            fileClient = new FileClient();
        }
        /// <summary>
        /// Accepts prebuilt clients, so the server endpoint and archive directory can be chosen by
        /// the caller.
        /// </summary>
        public STPClient(NetClient nc, FileClient fc)
        {
            netClient = nc;
            fileClient = fc;
        }

        /// <summary>
        /// Проверка существования сервера
        /// </summary>
        /// <returns></returns>
        public bool CheckConnection()
        {
            byte[][] bytes;
            // Any exception from SocketWork, such as a refused connection or a timeout, is read as
            // "no server".
            try
            {
                bytes = netClient.SocketWork(NetClient.Cmd.version, "");
            }
            catch
            {
                return false;
            }

            if (bytes.Length < 1)
                return false;

            // Registering the code pages provider makes code page 866 available to
            // Encoding.GetEncoding on .NET Core.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            
            // Only the first received packet is decoded and searched for the server's identifying
            // text.
            if (Encoding.GetEncoding(866).GetString(bytes[0]).Contains("STP TCP Server"))
                return true;
            
            return false;
        }

        /// <summary>
        /// Загркзка xml с сервера/архива выбранного файла 
        /// </summary>
        /// <param name="link">путь к файлу с сервера/архиву</param>
        /// <returns>xml</returns>
        public Pasport GetPasport(string link)
        {
            Pasport pasport = new Pasport();
            List<byte> byteArr = new List<byte>();
            
            // Up to three attempts with a three-second pause between them; when the third attempt
            // fails, the caught exception is rethrown.
            int retries = 0;
            bool retry = false;
            do
            {
                retry = false;
                // Both are recreated on each attempt so that bytes from a failed try are not mixed
                // into the result.
                pasport = new Pasport();
                byteArr = new List<byte>();

                try
                {
                    byte[][] bytes = netClient.SocketWork(NetClient.Cmd.pasp_download, link);

                    // All received packets are concatenated into the passport's single byte array.
                    foreach (var file in bytes) byteArr.AddRange(file);

                    pasport.byteArr = byteArr.ToArray();
                }
                catch
                {
                    retry = true;
                    retries++;
                    if (retries >= 3)
                        throw;
                    System.Threading.Thread.Sleep(3000);
                }
            }
            while (retry && retries < 3);
            
            return pasport;
        }

        /// <summary>
        /// Возвращает перечень паспортов выбранного дня
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public (String vdp, string path)[] GetListPasport(DateTime date)
        {
            List<(String vdp, string path)> list = new List<(string vdp, string path)>();

            // The escaped slashes give literal '/' separators whatever the culture, so the request
            // value looks like yyyy/MM/dd.
            string date_str = date.ToString("yyyy\\/MM\\/dd");
            byte[][] bytes = netClient.SocketWork(NetClient.Cmd.dir_browse, date_str);

            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding en = Encoding.GetEncoding(866);

            foreach (var file in bytes)
            {
                string val = "";

                string f = en.GetString(file);
                // Everything after the first '-' is kept, each piece is cut at its first '.', and
                // the pieces are rejoined with '-'; "a-12.x" gives "12", "a-12-3.x" gives "12-3",
                // and a name without '-' is dropped.
                string[] strs = f.Split('-');

                if (strs.Length > 1)
                    for (int i = 1; i < strs.Length; i++)
                    {
                        if (val.Length > 0)
                            val += "-";

                        val += strs[i].Split('.')[0];
                    }

                if (!String.IsNullOrEmpty(val))
                    list.Add((val, (date_str + "/" + f)));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Формирование общего архива данных Аналоговых и Дискретных
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="vdp"></param>
        /// <returns></returns>
        public ADresult GetAnalogDiscret(DateTime start, DateTime end, ushort vdp)
        {
            DateTime time = start;

            byte[] bytes = new byte[0] { };
            List<ByteMatrix> msgArr = new List<ByteMatrix>();

            // The loop runs while time minus one day is at or before end, so it reads one day past
            // end; start and end both at the same midnight fetch two days.
            for (; time.AddDays(-1) <= end; time = time.AddDays(1))
            {
                // Index 1 selects the analog/discrete file; GetADByteMatrix stamps its records
                // relative to that day's midnight.
                bytes = GetFile(time, vdp, 1);

                var temp = STPConverter.GetADByteMatrix(time, bytes);

                msgArr.AddRange(temp);
            }

            // Snapshots from all days are combined into per-signal series, with no filtering by
            // start or end.
            return STPConverter.AnalogDiscret(msgArr, vdp);
        }

        /// <summary>
        /// Получение int/str - данных/сообщений о работе АПКСИ
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="vdp"></param>
        /// <returns></returns>
        public List<IshData> GetIshData(DateTime start, DateTime end, ushort vdp)
        {
            List<IshData> ishDatas = new List<IshData>();
            // Starting one day early lets the first increment land on start; the check after
            // fetching means the first day past end is also read, which the time filter below then
            // trims.
            DateTime time = start.AddDays(-1);

            byte[] bytes = new byte[0] { };

            do
            {
                time = time.AddDays(1);

                // Index 0 selects the APKSI message file parsed by STPConverter.IshData.
                bytes = GetFile(time, vdp, 0);

                var temp = STPConverter.IshData(bytes);

                foreach (var value in temp)
                    if ((start <= value.time) && (value.time <= end))
                        ishDatas.Add(value);
            }
            while (time <= end);

            return ishDatas;
        }

        /// <summary>
        /// Получение данных о работе в разделенном виде - по циклам технологических операций
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="vdp"></param>
        /// <returns></returns>
        public List<TechCycle> GetTechCycle(DateTime start, DateTime end, ushort vdp)
        {
            List<TechCycle> techCycles = new List<TechCycle>();

            DateTime time = start;
            byte[] bytes = new byte[0] { };
            // Fallback cycle used when no earlier record is found: it begins at start with the
            // unloading_loading operation.
            TechCycle last = new TechCycle() { start = start, index = TechCycle.Operation.unloading_loading };

            // Steps back from the day before start, one day at a time and at most ten days, until
            // a day with a non-empty index-3 file is found.
            do
            {
                time = time.AddDays(-1);
                bytes = GetFile(time, vdp, 3);
            }
            while ((bytes.Length == 0) && (time > start.AddDays(-10)));

            if (bytes.Length != 0)
            {
                // The last cycle on that earlier day is the one still running when start is
                // reached.
                var arr = STPConverter.TechCycle(bytes);
                if (arr.Length != 0)
                    last = arr.Last();
            }

            // Walks forward from the day after the one found, so days between it and start are
            // read again and their cycles carried forward as last.
            do
            {
                time = time.AddDays(1);
                bytes = GetFile(time, vdp, 3);

                var arr = STPConverter.TechCycle(bytes);

                foreach (var tech in arr)
                {
                    // A cycle starting at or before start replaces the carried cycle, because it
                    // is the one in effect at start.
                    if (tech.start <= start)
                        last = tech;
                    else if (tech.start >= end)
                    {
                        last.end = tech.start;
                        techCycles.Add(last);
                        last = tech;
                        break;
                    }
                    else if ((tech.start > start) && (tech.start < end))
                    {
                        // A cycle inside the range closes the previous one; when the previous one
                        // has the same operation as the last stored entry, that entry's end is
                        // extended instead of adding a duplicate.
                        last.end = tech.start;

                        if (techCycles.Count > 0 && techCycles[techCycles.Count - 1].index == last.index)
                            techCycles[techCycles.Count - 1].end = last.end;
                        else
                            techCycles.Add(last);

                        last = tech;
                    }
                }
            }
            while (time <= end && last.start < end);

            // With no boundary inside the range, one cycle covering the whole range is returned.
            if (techCycles.Count == 0)
            {
                last.start = start;
                last.end = end;
                techCycles.Add(last);
            }
            else if (techCycles[techCycles.Count - 1].end < end)
            {
                last.end = end;
                techCycles.Add(last);
            }

            return techCycles;
        }

        /// <summary>
        /// Загрузка данных проверки связи - защита
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="vdp"></param>
        /// <returns></returns>
        public List<Protect> GetProtectData(DateTime start, DateTime end, ushort vdp)
        {
            List<Protect> prots = new List<Protect>();

            DateTime time = start.AddDays(-1);

            byte[] bytes = new byte[0] { };

            do
            {
                time = time.AddDays(1);

                // Index 4 selects the binary connection-check file parsed by
                // STPConverter.ProtectData; records outside start to end are dropped.
                bytes = GetFile(time, vdp, 4);

                var temp = STPConverter.ProtectData(bytes);

                foreach (var prot in temp)
                    if ((start <= prot.time) && (prot.time <= end))
                        prots.Add(prot);
            }
            while (time <= end);

            return prots;
        }

        /// <summary>
        /// Загрузка файла с архива или с сервера (первоочередно с архива - архив просто быстрее и не грузит сервер)
        /// </summary>
        /// <param name="time"></param>
        /// <param name="vdp"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private byte[] GetFile(DateTime time, UInt16 vdp, UInt16 index)
        {
            // Builds the same name as FileClient.GetFile, which is also the value sent to the
            // server.
            string fileName = time.ToString("yyyyMMdd") + "." + vdp.ToString("D2") + index.ToString("D1");

            List<byte> outBytes = new List<byte>();

            outBytes.AddRange(fileClient.GetFile(time, vdp, index));

            // The server is asked only when the archive returned nothing, so a partially read
            // archive file is never combined with server data.
            if (outBytes.Count == 0)
            {
                byte[][] fileBytes = netClient.SocketWork(NetClient.Cmd.download_nh, fileName);

                foreach (byte[] temp in fileBytes)
                    outBytes.AddRange(temp);
            }

            return outBytes.ToArray();
        }
    }
}
