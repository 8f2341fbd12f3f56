/*
 * Request and response shapes for the data endpoints: the *Api types are parsed from the request
 * body and the *Client types are returned, where a Status left false marks a rejected or failed
 * request.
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

    public class DataCheckClient
    {
        public bool Status { get; set; }
        public bool Exist { get; set; }
        public ulong DataSize { get; set; }
    }

    public class DataCreateApi
    {
        public bool Status { get; set; }
        public DateTime DateAndTime { get; set; }
        public string Name { get; set; }
        public byte[] Struct { get; set; }
    }

    public class DataCreateClient
    {
        public bool Status { get; set; }
    }
}
