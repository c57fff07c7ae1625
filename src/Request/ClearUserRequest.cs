/*
 * Defines the DeleteAllPerson request, whose payload has one get-only Deleteall value that is
 * always "1", so callers set nothing.
 */
namespace VelraTro.Security.Hardware.HQVT.Request
{
    public class ClearUserRequest : PushBaseRequest<ClearUserItem>
    {
        public ClearUserRequest() : base("DeleteAllPerson")
        {
        }
    }
    public class ClearUserItem
    {
        public string Deleteall { get => "1"; }
    }
}
