/*
 * Wraps an MQTTnet client with lazy connection, JSON publishing, topic subscriptions and automatic
 * reconnection. PublishAsync, UnsubscribeAsync and the subscribe path each call ConnectAsync
 * first. ConnectAsync returns at once if already connected; otherwise it takes a semaphore,
 * attaches the event handlers once, and connects. When the connection drops, OnDisconnected
 * schedules a delayed reconnect with growing waits. OnConnected then resubscribes every topic kept
 * in the local callback table, because the clean session leaves the broker with no subscriptions.
 * Incoming messages are routed by exact topic to those callbacks. Dispose sets a flag that stops
 * further reconnects.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.Json;

namespace VelraTro.Security.Hardware.HQVT
{
    public class MQTTClient : IMQTTClient
    {
        private readonly IHostApplicationLifetime _appLifetime;
        private readonly IMqttClient _client;
        private readonly MqttClientOptions _options;
        private readonly ILogger _logger;
        /// <summary>
        /// Dispose sets this before disconnecting. OnDisconnected checks it so the disconnect
        /// caused by disposal schedules no reconnect.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Ensures the event handlers are attached only once, however many times ConnectAsync
        /// connects.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Exponent for the reconnect delay. It rises with each scheduled retry and resets to zero
        /// once a connect call returns without throwing.
        /// </summary>
        private int _reconnectAttempts;

        /// <summary>
        /// Local callbacks keyed by trimmed topic. A value becomes a multicast delegate when the
        /// same topic is subscribed more than once.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<string>>
            _subscribes = new ConcurrentDictionary<string, Action<string>>();

        /// <summary>
        /// Lets only one caller run the connect sequence at a time, whether it is a publish, a
        /// subscribe or a reconnect task.
        /// </summary>
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// 初始化MQTT客户端（生命周期已绑定应用程序）
        /// </summary>
        /// <param name="appLifetime">应用程序生命周期管理接口</param>
        /// <param name="factory">MQTT客户端工厂</param>
        /// <param name="logger">日志记录器</param>
        /// <param name="server">服务端地址</param>
        /// <param name="port">端口</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public MQTTClient(IHostApplicationLifetime appLifetime,
            MqttClientFactory factory,
            ILogger<MQTTClient> logger,
            string server = "mqtt.broker.example",
            int port = 1883,
            string username = "mqtt",
            string password = "<MQTT_PASSWORD>")
        {
            _appLifetime = appLifetime;
            _logger = logger;

            _client = factory.CreateMqttClient();
            // A fresh GUID in the client id keeps each instance distinct at the broker. The clean
            // session means the broker keeps no subscriptions across reconnects.
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(server, port)
                .WithCredentials(username, password)
                .WithClientId($"RenneVik.HQVT.{Guid.NewGuid():N}")
                .WithCleanSession(true)
                .Build();
        }

        /// <summary>
        /// 发布强类型消息
        /// </summary>
        /// <typeparam name="TBody">消息类型</typeparam>
        /// <param name="topicName">目标主题名称</param>
        /// <param name="body">消息体对象（自动序列化为 JSON）</param>
        /// <param name="cancellationToken">取消令牌</param>
        public async Task<bool> PublishAsync<TBody>(string topicName, TBody body,
            CancellationToken cancellationToken = default)
        {
            // A null body publishes nothing and reports true. In the string overload, a blank
            // topic or body reports false.
            if (body is null) return true;

            return await PublishAsync(topicName, JsonConvert.SerializeObject(body, Constant.CacheSerializerSettings),
                cancellationToken);
        }

        /// <summary>
        /// 发布原始字符串消息
        /// </summary>
        /// <param name="topicName">目标主题名称</param>
        /// <param name="body">消息内容</param>
        /// <param name="cancellationToken">取消令牌</param>
        public async Task<bool> PublishAsync(string topicName, string body,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(topicName) || string.IsNullOrWhiteSpace(body)) return false;

            try
            {
                // ConnectAsync logs and swallows its own failures. A failed connect therefore
                // shows up only through the publish call below, where any exception is caught and
                // reported as false.
                await ConnectAsync();

                var applicationMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(topicName.Trim())
                    .WithPayload(body)
                    .WithContentType("application/json")
                    .Build();

                var result = await _client.PublishAsync(applicationMessage, cancellationToken);
                // A null result counts as failure. Only the Success reason code returns true.
                var success = result?.ReasonCode == MqttClientPublishReasonCode.Success;
                if (success)
                {
                    _logger.LogDebug("发布消息成功 -> 主题: {Topic}, 内容: {Body}", topicName, body);
                }
                else
                {
                    _logger.LogWarning("发布消息失败 -> 主题: {Topic}, 原因: {Reason}", topicName, result?.ReasonString);
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "消息发布异常 -> 主题: {Topic}", topicName);
                return false;
            }
        }

        /// <summary>
        /// 订阅强类型消息
        /// </summary>
        /// <typeparam name="TBody">接收消息类型</typeparam>
        /// <param name="topicName">订阅主题名称</param>
        /// <param name="callback">消息处理回调</param>
        public Task SubscribeAsync<TBody>(string topicName, Action<TBody> callback)
        {
            // Wraps the typed callback in a string handler. Blank payloads are dropped, and JSON
            // errors are logged rather than thrown. Exceptions from the callback itself reach
            // OnMessageReceived, which logs them.
            return SubscribeInternalAsync(topicName, body =>
            {
                if (string.IsNullOrWhiteSpace(body)) return;

                try
                {
                    var message = JsonConvert.DeserializeObject<TBody>(body);
                    callback(message);
                }
                catch (JsonException ex)
                {
                    _logger.LogError(ex, "消息反序列化失败 -> 主题: {Topic}, 内容: {Body}", topicName, body);
                }
            });
        }

        /// <summary>
        /// 取消订阅指定主题
        /// </summary>
        /// <param name="topicName">已订阅的主题名称</param>
        /// <param name="cancellationToken">取消令牌</param>
        public async Task UnsubscribeAsync(string topicName, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(topicName)) return;

            await ConnectAsync();

            var topic = topicName.Trim();
            // The local callback is removed only after the broker call returns. If that call
            // throws, the callback stays and is resubscribed on the next connect. Removal drops
            // every handler combined under the topic.
            await _client.UnsubscribeAsync(topic, cancellationToken);
            _subscribes.TryRemove(topic, out _); // 移除本地回调
            _logger.LogInformation("取消订阅成功 -> 主题: {Topic}", topic);
        }

        /// <summary>
        /// 释放MQTT客户端资源
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            // Set before disconnecting, because the disconnect raises OnDisconnected, which must
            // see this flag to skip reconnecting.
            _disposed = true;

            try
            {
                // 断开连接（如果已连接）
                if (_client.IsConnected)
                {
                    // Blocks on the async disconnect, which ApplicationStopping can cancel. Any
                    // exception is logged by the catch below, and the remaining disposal steps
                    // then do not run.
                    _client.DisconnectAsync(new MqttClientDisconnectOptions(),
                        _appLifetime.ApplicationStopping).GetAwaiter().GetResult();
                    _logger.LogInformation("MQTT 连接已主动断开");
                }

                _client.Dispose();
                _connectLock.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "断开连接时发生异常");
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 订阅主题（收到消息后回调）
        /// </summary>
        private async Task SubscribeInternalAsync(string topicName, Action<string> callback)
        {
            if (string.IsNullOrWhiteSpace(topicName)) return;

            await ConnectAsync();

            var topic = topicName.Trim();
            // The topic is stored before the broker subscribe, so OnConnected also covers it after
            // reconnects, even if the subscribe below throws. Subscribing again to the same topic
            // appends the callback, so both run for each message.
            _subscribes.AddOrUpdate(topic, callback,
                (_, existing) => existing + callback);

            // 订阅下行
            var filter = new MqttTopicFilterBuilder()
                .WithTopic(topic)
                .WithExactlyOnceQoS()
                .Build();

            await _client.SubscribeAsync(filter, _appLifetime.ApplicationStopping);
            _logger.LogInformation("订阅成功 -> 主题: {Topic}", topic);
        }

        /// <summary>
        /// 连接MQTT服务器（线程安全，生命周期感知）
        /// </summary>
        private async Task ConnectAsync()
        {
            // Fast path without the lock. The check repeats inside the lock because another caller
            // may have connected while this one waited.
            if (_client.IsConnected) return;

            await _connectLock.WaitAsync();
            try
            {
                if (_client.IsConnected) return;

                // 初始化事件处理程序
                if (!_initialized)
                {
                    _client.DisconnectedAsync += OnDisconnected;
                    _client.ConnectedAsync += OnConnected;
                    _client.ApplicationMessageReceivedAsync += OnMessageReceived;
                    // Handlers are attached before the first connect, so OnConnected already runs
                    // for that first connection.
                    _initialized = true;
                }

                // 使用应用程序的生命周期取消令牌
                var result
                    = await _client.ConnectAsync(_options, _appLifetime.ApplicationStopping);
                LogConnectionResult(result, "连接结果");
                // Reached only when ConnectAsync returns without throwing, whatever the result
                // code logged above.
                _reconnectAttempts = 0; // 重置重连计数器
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "MQTT 连接异常");
            }
            finally
            {
                _connectLock.Release();
            }
        }

        /// <summary>
        /// 处理断开连接事件
        /// </summary>
        private Task OnDisconnected(MqttClientDisconnectedEventArgs e)
        {
            _logger.LogWarning("MQTT 连接断开 -> 原因: {Reason}", e.Reason);

            // After Dispose, disconnects are only logged and never trigger a reconnect.
            if (_disposed) return Task.CompletedTask;

            // 异步重连（使用指数退避策略并支持取消）
            _ = Task.Run(async () =>
            {
                try
                {
                    // The delay doubles from 1 second: attempts 0, 1 and 2 wait 1, 2 and 4
                    // seconds. From attempt 5, where 2^5 is 32, the wait is capped at 30 seconds.
                    var delay = TimeSpan.FromSeconds(Math.Min(Math.Pow(2, _reconnectAttempts), 30));
                    _reconnectAttempts++;

                    // Stopping the application cancels the wait with TaskCanceledException, which
                    // is logged and ends this retry.
                    await Task.Delay(delay, _appLifetime.ApplicationStopping);
                    // A failed attempt is logged inside ConnectAsync. The counter already rose, so
                    // the next scheduled retry waits longer.
                    await ConnectAsync();
                }
                catch (TaskCanceledException)
                {
                    _logger.LogInformation("重连任务已取消");
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// 处理连接成功事件
        /// </summary>
        private async Task OnConnected(MqttClientConnectedEventArgs e)
        {
            _logger.LogInformation("MQTT 连接成功 -> 服务端: {Server}", _options.ChannelOptions.ToString());

            // 清除会话重连后服务端已无订阅，重新订阅本地已登记的主题
            foreach (var topic in _subscribes.Keys)
            {
                // Topics are resubscribed one at a time at QoS 2. An exception here stops the
                // loop, so later topics are skipped.
                await _client.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(topic).WithExactlyOnceQoS().Build(),
                    _appLifetime.ApplicationStopping);
            }
        }

        /// <summary>
        /// 记录连接结果
        /// </summary>
        private void LogConnectionResult(MqttClientConnectResult result, string prefix)
        {
            // Any result code other than Success is logged as a warning with the broker's reason.
            if (result.ResultCode == MqttClientConnectResultCode.Success)
            {
                _logger.LogDebug("{Prefix}: 成功 -> 客户端ID: {ClientId}", prefix, _options.ClientId);
            }
            else
            {
                _logger.LogWarning("{Prefix}: 失败 -> 代码: {Code}, 原因: {Reason}",
                    prefix, result.ResultCode, result.ReasonString);
            }
        }

        /// <summary>
        /// 处理消息接收事件
        /// </summary>
        private Task OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            var topic = e.ApplicationMessage.Topic;
            var payload = e.ApplicationMessage.ConvertPayloadToString();
            _logger.LogDebug("收到订阅消息 -> 主题: {Topic}, 内容: {Payload}", topic, payload);

            // The lookup uses the exact incoming topic string, so a message reaches a callback
            // only when its topic equals a stored key.
            if (_subscribes.TryGetValue(topic, out var callback))
            {
                try
                {
                    // Callback exceptions are logged here, so they do not propagate into the
                    // client's receive handler.
                    callback?.Invoke(payload);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "消息处理回调异常 -> 主题: {Topic}", topic);
                }
            }

            return Task.CompletedTask;
        }
    }
}
