/*
 * Subscribes to a device's MQTT topics and turns each incoming message into a platform call. Acks
 * become command results, Rec records become attendance items, and heartbeats mark devices online.
 * SubscribeDeviceAsync takes the channel that names the per-device topics. It registers the three
 * subscriptions in order, awaiting each before the next.
 */
using System;
using System.Threading.Tasks;
using VelraTro.Security.Hardware.HQVT.Request;
using VelraTro.Security.Hardware.HQVT.Response;
using VelraTro.Security.Hardware.Abstractions;
using VelraTro.Security.Model;
using VelraTro.Security.Abstractions.Hardware;

namespace VelraTro.Security.Hardware.HQVT.Services
{
    [HardwareProducer("HQVT")]
    [HardwareVersion("1.28")]
    public class AttendanceSubscribeService : AttendanceSubscribeServiceBase
    {
        private readonly IServiceProvider _provider;
        private readonly IMQTTClient _client;

        public AttendanceSubscribeService(IServiceProvider provider, IMQTTClient client) : base(provider)
        {
            _client = client;
            _provider = provider;
        }

        protected override async Task SubscribeDeviceAsync(string channel)
        {
            // 主题
            string ackTopicName = $"mqtt/face/{channel}/Ack";
            string recTopicName = $"mqtt/face/{channel}/Rec";
            string heartBeatTopicName = $"mqtt/face/heartbeat";
            // The echoed MessageId becomes the command ID. ReturnCode is 0 when the
            // AckPersonResult reports "ok" and 1 otherwise.
            await _client.SubscribeAsync<ResultResponse<AckPersonResult>>(ackTopicName, async result =>
            {
                await WriteCommandResultAsync(new CommandResult
                {
                    Id = result.MessageId.ToLong(),
                    Sn = channel,
                    ReturnCode = result.IsSuccessful ? 0 : 1
                });
            });

            await _client.SubscribeAsync<AttendResponse>(recTopicName, async result =>
            {
                // The converted item's Sn is stamped with the subscribed channel, and the result
                // of WriteAsync is discarded.
                AttendanceItem item = result.Convert<AttendanceItem>();
                item.Sn = channel;
                _ = await WriteAsync(item);
            });

            // The heartbeat topic carries no channel, so the online request takes its channel from
            // the payload's FacesluiceId rather than from this subscription.
            await _client.SubscribeAsync<HeartbeatResponse>(heartBeatTopicName, async result =>
            {
                if (result.HasVal() && result.IsSuccessful)
                {
                    DeviceOnlineRequest online = new DeviceOnlineRequest
                    {
                        Channel = result.Info.FacesluiceId,
                        Time = result.Info.Time,
                        Type = DeviceType.Face
                    };
                    _ = await SetDeviceOnlineAsync(online);
                }
            });
        }
    }
}
