using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataClient;

namespace ShowTrend3.Libs
{
    /// <summary>
    /// Requests of APIController to the STP server selected in Config/config.json of the working folder.
    /// </summary>
    public class NetClient
    {
        private readonly STPClient stp = new STPClient();
        private readonly NETClient net;

        public NetClient()
        {
            DataClient.Struct.server server = stp.ListServers[stp.UseServer];
            net = new NETClient(server.ip, server.port);
        }

        /// <summary>
        /// Entry names of the folder, without the folder; empty when the server reports an error.
        /// </summary>
        public Queue<string> DirBrowse(string path)
        {
            Queue<string> entries = new Queue<string>();
            foreach (string entry in net.Full_Dir_Browse(path) ?? Array.Empty<string>())
                entries.Enqueue(String.IsNullOrEmpty(path) ? entry : entry.Substring(path.Length + 1));
            return entries;
        }

        public PasportVDP PaspDownload(string path)
        {
            DataClient.Struct.Pasport p = net.Full_Pasp_Download(path);
            return new PasportVDP
            {
                HaveDate = p.HasData,
                HavePasport = p.hasPasport,
                NumberVDP = p.numVDP ?? 0,
                TimeStart = p.dStart ?? default,
                TimeEnd = p.dEnd ?? default,
                KodNPlav = p.kod_npl,
                NPlav = p.nplav,
                RM = p.rm,
                Splav = p.splav,
                _is = p.iS,
                Notd = p.notd,
                VesSlit = p.vessl,
                Diam = p.diam,
                PrPl = p.prpl,
                Tin = p.tin,
                Dzap = p.dzap,
                Dlog = (ushort)p.dlog,
                Last = (ushort)p.last,
                Dlper = (ushort)p.dlper,
                Nazn = p.nazn,
                Kompl = p.kompl,
                Izl = p.izl,
                Robm = p.robm,
                Rizol = p.rizol,
                Dkr = p.dkr,
                Nkon = p.nkon,
                Pos = p.pos,
                Ukaz = p.ukaz,
                Zakaz = p.zakaz,
                Kat = p.kat,
                Pril = p.pril,
                Reserved = p.rezerved
            };
        }

        /// <summary>
        /// Start and stage code of each cycle of the furnace that starts in the span.
        /// </summary>
        public Task<SortedList<DateTime, int>> TechCycle(int vdp, DateTime start, DateTime end)
        {
            return Task.Run(() =>
            {
                SortedList<DateTime, int> cycles = new SortedList<DateTime, int>();
                foreach (var tc in stp.GetTechCycles(vdp, start, end))
                    cycles[tc.start] = (int)tc.index;
                return cycles;
            });
        }

        /// <summary>
        /// Values of the chosen signals (indexes in the furnace's analog list) from each day's
        /// analog/discrete file in the span. The span is in UTC, as APIController passes it.
        /// </summary>
        public Task<AnalogSignals> Analog(int vdp, DateTime start, DateTime end, int[] signals)
        {
            return Task.Run(() =>
            {
                AnalogSignals analog = new AnalogSignals(vdp) { signals = signals };
                for (DateTime day = start.ToLocalTime().Date; day <= end.ToLocalTime().Date; day = day.AddDays(1))
                {
                    foreach (var (time, bytes) in ByteConverter.BytesToTimeLine(net.Full_Download_NH(day, vdp, 1), day))
                    {
                        DateTime utc = time.ToUniversalTime();
                        if (utc >= start && utc <= end)
                            analog.AddRow(utc, bytes);
                    }
                }
                return analog;
            });
        }
    }
}
