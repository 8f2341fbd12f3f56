/*
 * Plain data holder for a flag, a timestamp and a name, with no logic.
 */
using System;

namespace ApiServer.ApiStruct
{
    public class PasportCheckRep
    {
        public bool HasData { get; set; }
        public DateTime DateTime { get; set; }
        public string Name { get; set; }
    }
}
