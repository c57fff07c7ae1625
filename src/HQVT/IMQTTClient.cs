using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.HQVT
{
    public interface IMQTTClient : IDisposable
    {
        Task<bool> PublishAsync<TBody>(string topicName, TBody body, CancellationToken cancellationToken = default);
        Task<bool> PublishAsync(string topicName, string body, CancellationToken cancellationToken = default);
        Task SubscribeAsync<TBody>(string topicName, Action<TBody> callback);
        Task UnsubscribeAsync(string topicName, CancellationToken cancellationToken = default(CancellationToken));
    }
}
