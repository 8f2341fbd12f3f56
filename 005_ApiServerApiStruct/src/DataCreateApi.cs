/*
 * Holds a status flag, a timestamp, a name and a raw byte array in settable properties.
 */
using System;

namespace ApiServer.ApiStruct
{
    public class DataCreateApi
    {
        public bool Status { get; set; }
        public DateTime DateAndTime { get; set; }
        public string Name { get; set; }
        public byte[] Struct { get; set; }
    }
}
