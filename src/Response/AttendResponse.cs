/*
 * Maps the JSON record a device publishes on its Rec topic. It holds who matched, the similarity
 * scores, picture, time, card and ID data, temperature and code-scan fields. The subscribe service
 * converts it into an AttendanceItem.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.HQVT.Response
{
    public class AttendResponse : BaseResponse<AttendItem>
    {
    }
    public class AttendItem : BaseResult
    {
        public string CustomId { get; set; }
        public string PersonId { get; set; }
        public string PersonName { get; set; }

        [JsonProperty("RecordID")]
        public int RecordID { get; set; }

        [JsonProperty("VerifyStatus")]
        public int VerifyStatus { get; set; }

        [JsonProperty("PersonType")]
        public int PersonType { get; set; }

        public string FacesluiceId { get; set; }
        public string FacesluiceName { get; set; }
        public float Similarity1 { get; set; }
        public float Similarity2 { get; set; }
        public string Pic { get; set; }
        public string Time { get; set; }

        /// <summary>
        /// Bound to the lower-case JSON key "otype".
        /// </summary>
        [JsonProperty("otype")]
        public int OType { get; set; }
        public int CardNum2 { get; set; }

        [JsonProperty("RFIDCard")]
        public string RFIDCard { get; set; }

        public string IdCard { get; set; }
        public string Telnum { get; set; }
        public string Direction { get; set; }
        public decimal Temperature { get; set; }
        public int TemperatureAlarm { get; set; }

        [JsonProperty("PushType")]
        public int PushType { get; set; }

        /// <summary>
        /// Bound to the JSON key "nQRCodeType". That key differs from the property name by more
        /// than case, so without the attribute this value would not bind.
        /// </summary>
        [JsonProperty("nQRCodeType")]
        public int QRCodeType { get; set; }

        public string GuoKangCodeName { get; set; }
        public string GuoKangCodeIDCard { get; set; }
        public string GuoKangCodeAddr { get; set; }
        public string GuoKangCodeDate { get; set; }

        /// <summary>
        /// Always true, so the enclosing response's IsSuccessful reduces to whether Info passes
        /// HasVal.
        /// </summary>
        public override bool IsSuccessful => true;
    }
}
