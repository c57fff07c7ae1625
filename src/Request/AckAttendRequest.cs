/*
 * Defines the PushAck request, whose AckAttend payload acknowledges one snapshot or record by ID,
 * with a result, a detail and an ack type that defaults to 0.
 */
namespace VelraTro.Security.Hardware.HQVT.Request
{
    public class AckAttendRequest : PushBaseRequest<AckAttend>
    {
        public AckAttendRequest() : base("PushAck")
        {
        }
    }
    public class AckAttend
    {
        public int PushAckType { get; set; } = 0;
        public int SnapOrRecordID { get; set; }
        public string Result { get; set; }
        public string Detail { get; set; }
    }
}
