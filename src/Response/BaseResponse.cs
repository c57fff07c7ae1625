/*
 * Common response envelope whose success is delegated to the payload's own IsSuccessful rule.
 */
using VelraTro.Model;

namespace VelraTro.Security.Hardware.HQVT.Response
{
    public abstract class BaseResponse<TInfo> : IResponse
        where TInfo : BaseResult
    {
        public virtual string MessageId { get; set; }
        public virtual string Operator { get; set; }
        public virtual TInfo Info { get; set; }
        /// <summary>
        /// The &amp;&amp; short-circuits, so Info.IsSuccessful is read only after HasVal has
        /// accepted Info.
        /// </summary>
        public virtual bool IsSuccessful => Info.HasVal() && Info.IsSuccessful;
    }
    public abstract class BaseResult
    {
        public abstract bool IsSuccessful { get; }
    }
}
