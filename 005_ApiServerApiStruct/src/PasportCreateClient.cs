/*
 * Wraps a single settable status flag, in the same shape as DataCreateClient.
 */
namespace ApiServer.ApiStruct
{
    public class PasportCreateClient
    {
        public bool Status { get; set; }
    }
}
