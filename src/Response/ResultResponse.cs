/*
 * ResultResponse wraps any BaseResult payload; AckPersonResult reports a per-person result and
 * detail.
 */
namespace VelraTro.Security.Hardware.HQVT.Response
{
    public class ResultResponse<TResult> : BaseResponse<TResult>
        where TResult : BaseResult
    {
    }
    public class AckPersonResult : BaseResult
    {
        public string FacesluiceId { get; set; }
        public string PersonId { get; set; }
        public string CustomId { get; set; }
        public string Result { get; set; }
        public string Detail { get; set; }
        /// <summary>
        /// A case-insensitive match on "ok": "OK" or "Ok" succeed, while null, empty or any other
        /// text fails.
        /// </summary>
        public override bool IsSuccessful => string.Equals(Result, "ok", System.StringComparison.OrdinalIgnoreCase);
    }
}
