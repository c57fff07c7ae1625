/*
 * Defines the EditPerson request, whose UserItem payload describes one person: identity, contact
 * details, card and Wiegand settings, and a picture URI.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.HQVT.Request
{
    public class PushUserRequest : PushBaseRequest<UserItem>
    {
        public PushUserRequest() : base("EditPerson")
        {
        }
    }

    public class UserItem
    {
        /// <summary>
        /// Get-only and always the empty string, so every serialized payload sends an empty
        /// PersonId whatever the caller sets elsewhere.
        /// </summary>
        public string PersonId { get => string.Empty; }
        public string CustomId { get; set; }
        public string Name { get; set; }
        public int PersonType { get; set; }
        public int TempCardType { get; set; }
        public int Nation { get; set; }
        public int Gender { get; set; }
        public string IdCard { get; set; }
        public string Birthday { get; set; }
        public string Telnum1 { get; set; }
        public string Native { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public int CardType2 { get; set; }

        /// <summary>
        /// The attribute gives the JSON key explicitly instead of leaving it to the serializer's
        /// naming rules, and the other attributed card fields below do the same.
        /// </summary>
        [JsonProperty("WiegandType")]
        public int WiegandType { get; set; }

        [JsonProperty("WGFacilityCode")]
        public int WGFacilityCode { get; set; }

        public int CardNum2 { get; set; }

        [JsonProperty("CardMode")]
        public int CardMode { get; set; }

        [JsonProperty("RFCardMode")]
        public int RFCardMode { get; set; }

        [JsonProperty("RFIDCard")]
        public string RFIDCard { get; set; }

        public int CardType { get; set; }
        public string PicURI { get; set; }
    }
}
