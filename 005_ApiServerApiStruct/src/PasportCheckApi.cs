/*
 * Holds a status flag, a timestamp and a name, in the same shape as DataCheckApi.
 */
using System;

namespace ApiServer.ApiStruct
{
    public class PasportCheckApi
    {
        public bool Status { get; set; }
        public DateTime DateAndTime { get; set; }
        public string Name { get; set; }
    }
}
