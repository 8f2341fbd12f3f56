/*
 * Same fields as PasportCheckRep plus a Pasport value, all settable, with no defaults or logic.
 */
using System;
using DataClient.Struct;

namespace ApiServer.ApiStruct
{
    public class PasportCreateRep
    {
        public bool HasData { get; set; }
        public DateTime DateTime { get; set; }
        public string Name { get; set; }
        public Pasport Pasp { get; set; }
    }
}
