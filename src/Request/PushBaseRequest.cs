/*
 * Generic push request envelope: an operator name fixed by each subclass constructor, a caller-set
 * message ID and a typed Info payload.
 */
using VelraTro.Model;

namespace VelraTro.Security.Hardware.HQVT.Request
{
    public class PushBaseRequest<TInfo> : IRequest
    {
        public PushBaseRequest(string @operator)
        {
            Operator = @operator;
        }
        public virtual string MessageId { get; set; }
        /// <summary>
        /// The private setter leaves the constructor as the only place this class assigns it.
        /// </summary>
        public virtual string Operator { get; private set; }
        public virtual TInfo Info { get; set; }
    }
}
