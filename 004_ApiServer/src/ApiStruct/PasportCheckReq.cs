/*
 * Data holder pairing two flags with a Pasport value; Status starts true, Exist starts false.
 */
using DataClient.Struct;

namespace ApiServer.ApiStruct
{
    public class PasportCheckReq
    {
        public bool Status { get; set; } = true;

        public bool Exist { get; set; }

        public Pasport Pasp { get; set; }
    }
}
