/*
 * Holds only a Status flag, which starts true unless a caller sets it false.
 */
namespace ApiServer.ApiStruct
{
    public class PasportCreateReq
    {
        public bool Status { get; set; } = true;
    }
}
