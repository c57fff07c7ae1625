/*
 * Stands in for the platform's IAttendanceHandle in tests: it hands out queued command texts and
 * records every report the plugin writes. Reports go into BlockingCollections so that the MQTT
 * tests can wait for them with a timeout. Every write returns true. The sn argument is ignored, so
 * all devices draw from one Pending list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraTro.Security.Abstractions.Hardware;
using VelraTro.Security.Hardware;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.HQVT.Tests
{
    /// <summary>
    /// 测试中的宿主侧处理：待下发命令与收到的上报
    /// </summary>
    public class TestHandle : IAttendanceHandle
    {
        /// <summary>
        /// Set by the plugin's AttendanceService itself; the MQTT tests check that it holds the
        /// registered instance.
        /// </summary>
        public AttendanceServiceBase DownstreamService { get; set; }

        /// <summary>
        /// A plain list that tests fill before triggering a push; its contents are handed out only
        /// once.
        /// </summary>
        public List<string> Pending { get; } = new List<string>();

        public BlockingCollection<AttendanceItem> Items { get; } = new BlockingCollection<AttendanceItem>();

        public BlockingCollection<CommandResult> Results { get; } = new BlockingCollection<CommandResult>();

        public BlockingCollection<DeviceOnlineRequest> Online { get; } = new BlockingCollection<DeviceOnlineRequest>();

        public Task<IEnumerable<string>> GetCommandItemListAsync(string sn)
        {
            // The snapshot is taken before clearing, because returning Pending itself would hand
            // back a list that Clear has just emptied.
            var pending = Pending.ToArray();
            Pending.Clear();
            return Task.FromResult<IEnumerable<string>>(pending);
        }

        public Task<bool> WriteAsync(AttendanceItem item)
        {
            Items.Add(item);
            return Task.FromResult(true);
        }

        public Task<bool> WriteCommandResultAsync(CommandResult result)
        {
            Results.Add(result);
            return Task.FromResult(true);
        }

        public Task<bool> SetDeviceOnlineAsync(DeviceOnlineRequest request)
        {
            Online.Add(request);
            return Task.FromResult(true);
        }
    }
}
