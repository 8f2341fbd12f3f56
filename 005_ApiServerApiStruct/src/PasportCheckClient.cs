/*
 * Carries status and existence flags plus an unsigned 64-bit PaspSum value.
 */
namespace ApiServer.ApiStruct
{
    public class PasportCheckClient
    {
        public bool Status { get; set; }
        public bool Exist { get; set; }
        public ulong PaspSum { get; set; }
    }
}
