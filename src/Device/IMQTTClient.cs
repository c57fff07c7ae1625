using VelraTro.Security.Hardware;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.HQVT
{
    /// <summary>
    /// MQTT客户端接口（生命周期已绑定应用程序）
    /// <para>实现功能：</para>
    /// <para>1. 连接管理（自动重连/指数退避策略）</para>
    /// <para>2. 强类型消息发布与订阅</para>
    /// <para>3. 资源安全释放</para>
    /// </summary>
    public interface IMQTTClient : IDisposable
    {
        /// <summary>
        /// 发布强类型消息（自动序列化）
        /// </summary>
        /// <typeparam name="TBody">消息类型</typeparam>
        /// <param name="topicName">目标主题名称</param>
        /// <param name="body">消息体对象（自动序列化为JSON）</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <example>
        /// await client.PublishAsync&lt;DeviceCommand&gt;("cmd/123", command);
        /// </example>
        Task<bool> PublishAsync<TBody>(string topicName, TBody body, CancellationToken cancellationToken = default);

        /// <summary>
        /// 发布原始字符串消息（跳过序列化）
        /// </summary>
        /// <param name="topicName">目标主题名称</param>
        /// <param name="body">原始消息内容</param>
        /// <param name="cancellationToken">取消令牌</param>
        Task<bool> PublishAsync(string topicName, string body, CancellationToken cancellationToken = default);

        /// <summary>
        /// 订阅强类型消息（自动反序列化）
        /// </summary>
        /// <typeparam name="TBody">接收消息类型</typeparam>
        /// <param name="topicName">订阅主题名称</param>
        /// <param name="callback">消息处理回调</param>
        /// <example>
        /// await client.SubscribeAsync&lt;DeviceResponse&gt;("resp/123", msg => 
        ///     Console.WriteLine(msg.Status));
        /// </example>
        Task SubscribeAsync<TBody>(string topicName, Action<TBody> callback);

        /// <summary>
        /// 取消订阅指定主题
        /// </summary>
        /// <param name="topicName">已订阅的主题名称</param>
        /// <param name="cancellationToken">取消令牌</param>
        Task UnsubscribeAsync(string topicName, CancellationToken cancellationToken = default);
    }
}
