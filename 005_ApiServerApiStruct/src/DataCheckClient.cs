/*
 * Carries a status flag, an existence flag and an unsigned 64-bit size.
 */
namespace ApiServer.ApiStruct
{
    public class DataCheckClient
    {
        public bool Status { get; set; }
        public bool Exist { get; set; }
        public ulong DataSize { get; set; }
    }
}
