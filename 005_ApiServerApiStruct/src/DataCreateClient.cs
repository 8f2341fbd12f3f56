/*
 * Wraps a single settable status flag and carries no other data.
 */
namespace ApiServer.ApiStruct
{
    public class DataCreateClient
    {
        public bool Status { get; set; }
    }
}
