/*
 * Pairs a status flag with a Pasport object held in Pasp.
 */
using DataClient.Struct;

namespace ApiServer.ApiStruct
{
    public class PasportCreateApi
    {
        public bool Status { get; set; }
        public Pasport Pasp { get; set; }
    }
}
