/*
 * Plain data holder for one record's fields: NetClient.PaspDownload returns it and the Pasport
 * endpoint reads it. Two flags report whether the record had a time range and a record body.
 */
using System;
using Newtonsoft.Json.Linq;

namespace ShowTrend3.Libs
{
    public class PasportVDP
    {
        public int NumberVDP;
        public DateTime TimeStart;
        public DateTime TimeEnd;
        /// <summary>
        /// Both flags start false, and the Pasport endpoint sends the detailed fields only when
        /// HavePasport is true.
        /// </summary>
        public bool HaveDate = false;
        public bool HavePasport = false;
        public int KodNPlav;
        public string NPlav;
        public string RM;
        public string Splav;
        public string _is;
        public ushort Notd;
        public ushort VesSlit;
        public ushort Diam;
        public ushort PrPl;
        public string Tin;
        public string Dzap;
        public ushort Dlog;
        public ushort Last;
        public ushort Dlper;
        public string Nazn;
        public ushort Kompl;
        public ushort Izl;
        public float Robm;
        public float Rizol;
        public ushort Dkr;
        public string Nkon;
        public string Pos;
        public string Ukaz;
        public string Zakaz;
        public string Kat;
        public string Pril;
        public string Reserved;

        public JArray JsonFormat()
        {
            JArray jobj = new JArray();
            return jobj;
        }
    }
}
