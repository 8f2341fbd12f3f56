/*
 * Holds a status flag, a timestamp and a name as settable properties.
 */
using System;

namespace ApiServer.ApiStruct
{
    public class DataCheckApi
    {
        public bool Status { get; set; }
        public DateTime DateAndTime { get; set; }
        public string Name { get; set; }
    }
}
