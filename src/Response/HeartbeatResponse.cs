/*
 * Maps a heartbeat message whose payload gives the device's facesluiceId and time under lower-case
 * JSON keys and always counts as successful.
 */
using System;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.HQVT.Response
{
    public class HeartbeatResponse : BaseResponse<HeartbeatItem>
    {

    }
    public class HeartbeatItem : BaseResult
    {
        [JsonProperty("facesluiceId")]
        public string FacesluiceId { get; set; }

        [JsonProperty("time")]
        public DateTime Time { get; set; }

        public override bool IsSuccessful => true;
    }
}
