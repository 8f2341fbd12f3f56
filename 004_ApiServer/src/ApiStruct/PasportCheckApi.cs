/*
 * Request and response shapes for the pasport endpoints. A default-constructed response leaves
 * Status false, which the controller returns on any rejection or error, and PaspSum holds a byte
 * sum, not a size.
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

    public class PasportCheckClient
    {
        public bool Status { get; set; }
        public bool Exist { get; set; }
        public ulong PaspSum { get; set; }
    }

    public class PasportCreateApi
    {
        public bool Status { get; set; }
        public DataClient.Struct.Pasport Pasp { get; set; }
    }

    public class PasportCreateClient
    {
        public bool Status { get; set; }
    }
}
