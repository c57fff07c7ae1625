/*
 * Defines the DelPerson request, whose payload names the single person to remove by CustomId.
 */
namespace VelraTro.Security.Hardware.HQVT.Request
{
    public class DeleteUserRequest : PushBaseRequest<DeleteUserItem>
    {
        public DeleteUserRequest() : base("DelPerson")
        {
        }
    }

    public class DeleteUserItem
    {
        public string CustomId { get; set; }
    }
}
