/*
 * Runs the HQVT plugin against a real MQTTnet broker on the loopback address. MqttFixture starts
 * the broker on a free port, then a generic host that loads the plugin through AddHQVT, then a
 * client that plays device SN1. Downstream commands are observed through that client's
 * subscription to mqtt/face/SN1. Upstream reports are published by the same client and read back
 * from the TestHandle collections the plugin writes into. All tests in MqttTests share one
 * fixture, so each test must take exactly the messages it causes; a message left behind would be
 * taken by a later test's Next.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Server;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VelraTro.Security.Hardware.Abstractions;
using VelraTro.Security.Model;
using Xunit;

namespace VelraTro.Security.Hardware.HQVT.Tests
{
    /// <summary>
    /// 本机 127.0.0.1 上的 MQTT 服务端、按注册方法加载插件的宿主，以及扮演设备的客户端
    /// </summary>
    public class MqttFixture : IAsyncLifetime
    {
        public MqttServer Server { get; private set; }

        public IHost Host { get; private set; }

        public TestHandle Handle { get; } = new TestHandle();

        public IMqttClient Device { get; private set; }

        /// <summary>
        /// 设备在 mqtt/face/SN1 上收到的命令
        /// </summary>
        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();

        public AttendanceServiceBase Service => Host.Services.GetRequiredService<AttendanceServiceBase>();

        public async Task InitializeAsync()
        {
            // Binding port 0 lets the operating system pick a free port; the listener is stopped
            // at once so the broker can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build());
            await Server.StartAsync();

            var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
            // With all logging providers removed, the host's log output goes nowhere.
            builder.Logging.ClearProviders();
            // The fixture's own TestHandle is registered as the host-side handle, so whatever the
            // plugin writes lands in collections the tests can read.
            builder.Services.AddSingleton<IAttendanceHandle>(Handle);
            // AddHQVT gets the broker's loopback address and the chosen port, so the plugin
            // connects to this fixture's broker.
            builder.Services.AddHQVT("127.0.0.1", port, "platform", "secret");
            Host = builder.Build();
            await Host.StartAsync();
            // Subscribing SN1 makes the plugin listen on that device's upload topics, such as
            // mqtt/face/SN1/Ack used below.
            await Host.Services.GetRequiredService<AttendanceSubscribeServiceBase>().SubscribeAsync("SN1");

            Device = new MqttClientFactory().CreateMqttClient();
            // The handler is attached before connecting and subscribing, so no command sent to the
            // device can arrive unrecorded.
            Device.ApplicationMessageReceivedAsync += e =>
            {
                Received.Add(e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            await Device.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build());
            // mqtt/face/SN1 is the topic on which downstream commands for SN1 arrive.
            await Device.SubscribeAsync("mqtt/face/SN1");
        }

        /// <summary>
        /// Teardown runs in reverse order of creation: the device and the host go first, and the
        /// broker they connect to is stopped last.
        /// </summary>
        public async Task DisposeAsync()
        {
            Device.Dispose();
            await Host.StopAsync();
            Host.Dispose();
            await Server.StopAsync();
            Server.Dispose();
        }
    }

    /// <summary>
    /// 经 MQTT 的下发、上报与客户端本身
    /// </summary>
    public class MqttTests : IClassFixture<MqttFixture>
    {
        private readonly MqttFixture _fixture;

        public MqttTests(MqttFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// TryTake waits up to five seconds; on timeout the assert fails the test with a message
        /// instead of blocking forever.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> collection)
        {
            Assert.True(collection.TryTake(out var item, TimeSpan.FromSeconds(5)), "等待消息超时");
            return item;
        }

        /// <summary>
        /// A command without info, or with info but no customId, yields null as the third value;
        /// the clear command therefore reads as DeleteAllPerson, its id and null.
        /// </summary>
        private (string, string, string) NextCommand()
        {
            var command = JObject.Parse(Next(_fixture.Received));
            return ((string)command["operator"], (string)command["messageId"], (string)command["info"]?["customId"]);
        }

        /// <summary>
        /// Publishes as the device, which is how upstream reports reach the plugin in these tests.
        /// </summary>
        private Task Publish(string topic, string payload) => _fixture.Device.PublishStringAsync(topic, payload);

        [Fact]
        public async Task Push_delete_and_clear_reach_the_device()
        {
            var service = _fixture.Service;

            // All three calls must return true before any message is read. The device must then
            // see the commands in the same order, each carrying its messageId and the ID number
            // A1.
            Assert.True(await service.PushAsync("SN1", new Employees { MessageId = 11, IDNum = "A1", Name = "张三" }));
            Assert.True(await service.DeleteAsync("SN1", new BaseEmployees { MessageId = 12, IDNum = "A1" }));
            Assert.True(await service.ClearAsync("SN1", 13));

            Assert.Equal(("EditPerson", "11", "A1"), NextCommand());
            Assert.Equal(("DelPerson", "12", "A1"), NextCommand());
            Assert.Equal(("DeleteAllPerson", "13", null), NextCommand());
        }

        [Fact]
        public async Task Pending_commands_are_sent_in_order_and_none_pending_is_success()
        {
            // Two raw texts are queued; TestHandle hands them out once and then empties its list.
            _fixture.Handle.Pending.AddRange(new[] { "{\"n\":1}", "{\"n\":2}" });

            // The first push must send both queued texts unchanged. The second push finds nothing
            // pending and must still return true without sending anything, because the next
            // message read must be the clear command.
            Assert.True(await _fixture.Service.PushAsync("SN1"));
            Assert.True(await _fixture.Service.PushAsync("SN1"));
            Assert.True(await _fixture.Service.ClearAsync("SN1", 3));

            Assert.Equal("{\"n\":1}", Next(_fixture.Received));
            Assert.Equal("{\"n\":2}", Next(_fixture.Received));
            Assert.Equal(("DeleteAllPerson", "3", null), NextCommand());
        }

        [Fact]
        public async Task Ack_becomes_a_command_result()
        {
            // messageId arrives as a string and must become a long Id. Result ok maps to
            // ReturnCode 0 and fail to 1, and Sn is taken from the topic.
            await Publish("mqtt/face/SN1/Ack", "{\"messageId\":\"21\",\"info\":{\"result\":\"ok\"}}");
            await Publish("mqtt/face/SN1/Ack", "{\"messageId\":\"22\",\"info\":{\"result\":\"fail\"}}");

            var ok = Next(_fixture.Handle.Results);
            var fail = Next(_fixture.Handle.Results);
            Assert.Equal((21L, "SN1", 0), (ok.Id, ok.Sn, ok.ReturnCode));
            Assert.Equal((22L, 1), (fail.Id, fail.ReturnCode));
        }

        [Fact]
        public async Task Rec_becomes_an_attendance_record()
        {
            // The device serial comes from the topic, not from the payload; AQID is the base64 of
            // the bytes 1, 2, 3 checked below.
            await Publish("mqtt/face/SN1/Rec", "{\"info\":{\"personName\":\"张三\",\"idCard\":\"A1\",\"direction\":\"entr\","
                + "\"time\":\"2026-12-11 08:30:00\",\"pic\":\"data:image/jpeg;base64,AQID\"}}");

            var item = Next(_fixture.Handle.Items);
            Assert.Equal(("SN1", "张三", new DateTime(2026, 12, 11, 8, 30, 0)), (item.Sn, item.Name, item.Time));
            Assert.Equal(new byte[] { 1, 2, 3 }, item.FileData);
        }

        [Fact]
        public async Task Subscriptions_come_back_after_the_broker_drops_the_connection()
        {
            var subscribed = new BlockingCollection<string>();
            // Records every topic the broker sees subscribed from now on, so the plugin's
            // resubscriptions can be awaited.
            _fixture.Server.ClientSubscribedTopicAsync += e =>
            {
                subscribed.Add(e.TopicFilter.Topic);
                return Task.CompletedTask;
            };
            var clients = await _fixture.Server.GetClientsAsync();
            // Only connections whose client id starts with the plugin's prefix are dropped; the
            // device client must stay connected, since it publishes below without reconnecting.
            foreach (var client in clients)
            {
                if (client.Id.StartsWith("RenneVik.HQVT.")) await client.DisconnectAsync();
            }

            // Other topics may be resubscribed first and are skipped; Next fails the test if no
            // further subscription arrives within five seconds before the Ack topic is seen.
            while (Next(subscribed) != "mqtt/face/SN1/Ack")
            {
            }
            // An Ack sent after the resubscription must again reach the handle, showing that the
            // reconnected plugin delivers messages.
            await Publish("mqtt/face/SN1/Ack", "{\"messageId\":\"41\",\"info\":{\"result\":\"ok\"}}");
            Assert.Equal(41, Next(_fixture.Handle.Results).Id);
        }

        [Fact]
        public async Task Heartbeat_sets_the_device_online_and_one_without_info_does_not()
        {
            // A heartbeat without info must produce no online request. Only one request is taken
            // below, so an entry from this first message would be taken first and fail the checks.
            await Publish("mqtt/face/heartbeat", "{\"operator\":\"HeartBeat\"}");
            // SN2 was never passed to SubscribeAsync, yet its heartbeat must still be reported,
            // with Channel taken from facesluiceId and Type set to Face.
            await Publish("mqtt/face/heartbeat", "{\"info\":{\"facesluiceId\":\"SN2\",\"time\":\"2026-12-11 09:00:00\"}}");

            var online = Next(_fixture.Handle.Online);
            Assert.Equal(("SN2", DeviceType.Face, new DateTime(2026, 12, 11, 9, 0, 0)), (online.Channel, online.Type, online.Time));
        }

        [Fact]
        public async Task Registered_client_unsubscribes_refuses_blank_topics_and_skips_what_is_not_json()
        {
            // The registered downstream service must be AttendanceService, and it must be the same
            // instance that the handle holds as DownstreamService.
            Assert.IsType<AttendanceService>(_fixture.Service);
            Assert.Same(_fixture.Service, _fixture.Handle.DownstreamService);

            var client = _fixture.Host.Services.GetRequiredService<IMQTTClient>();
            var seen = new BlockingCollection<string>();
            await client.SubscribeAsync<JObject>("test/topic", message => seen.Add((string)message["n"]));
            await Publish("test/topic", "{\"n\":\"1\"}");
            Assert.Equal("1", Next(seen));

            // After unsubscribing, the second message on test/topic must not reach the callback.
            await client.UnsubscribeAsync("test/topic");
            await Publish("test/topic", "{\"n\":\"2\"}");
            // Publishing to a blank topic must return false rather than throw.
            Assert.False(await client.PublishAsync(" ", "{}"));
            // A payload that is not JSON must be skipped without producing a result and without
            // blocking the Ack that follows.
            await Publish("mqtt/face/SN1/Ack", "not json");
            await Publish("mqtt/face/SN1/Ack", "{\"messageId\":\"31\",\"info\":{\"result\":\"ok\"}}");

            Assert.Equal(31, Next(_fixture.Handle.Results).Id);
            // Checked only after Ack 31 has arrived, which was published after the second
            // test/topic message, so that message has had time to show up if it were still
            // delivered.
            Assert.Empty(seen);
        }
    }
}
