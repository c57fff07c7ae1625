// 替身：代替 VelraTro 平台库 VelraTro.Security.Hardware（设备驱动基类与宿主接口）、
// VelraTro.Security.Hardware.Abstractions 与 VelraTro.Security.Abstractions.Hardware。
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using VelraTro.Model;
using VelraTro.Security.Abstractions.Hardware;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware
{
    /// <summary>
    /// 设备厂商
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareProducerAttribute : Attribute
    {
        public HardwareProducerAttribute(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }

    /// <summary>
    /// 设备协议版本
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareVersionAttribute : Attribute
    {
        public HardwareVersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }

    /// <summary>
    /// 设备型号（取自驱动类的厂商与版本特性）
    /// </summary>
    public class DeviceModel
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public string ProducerCode { get; set; }
    }

    /// <summary>
    /// 考勤设备下行服务基类
    /// </summary>
    public abstract class AttendanceServiceBase : IDependency
    {
        protected AttendanceServiceBase(ILoggerFactory loggerFactory)
        {
            var producer = GetType().GetCustomAttribute<HardwareProducerAttribute>()?.Code;
            var version = GetType().GetCustomAttribute<HardwareVersionAttribute>()?.Version;
            DeviceModel = new DeviceModel { Id = $"{producer}-{version}", Version = version, ProducerCode = producer };
        }

        /// <summary>
        /// 设备型号
        /// </summary>
        public DeviceModel DeviceModel { get; }

        public abstract Task<bool> PushAsync(string channel, Employees item);
        public abstract Task<bool> PushAsync(string channel);
        public abstract Task<bool> DeleteAsync(string channel, BaseEmployees item);
        public abstract Task<bool> ClearAsync(string channel, long messageId);
        public abstract Task<IEnumerable<CommandItem>> AddOrUpdateUserAsync(Employees item);
        public abstract Task<CommandItem> DeleteUserAsync(QueryEmployeeInfo query);
        public abstract Task<CommandItem> ClearDataAsync();
    }

    /// <summary>
    /// 宿主侧的考勤处理（由平台实现）
    /// </summary>
    public interface IAttendanceHandle
    {
        /// <summary>
        /// 下行服务（驱动创建时自行登记）
        /// </summary>
        AttendanceServiceBase DownstreamService { get; set; }

        /// <summary>
        /// 取出设备待下发的命令文本
        /// </summary>
        Task<IEnumerable<string>> GetCommandItemListAsync(string sn);

        Task<bool> WriteAsync(AttendanceItem item);
        Task<bool> WriteCommandResultAsync(CommandResult result);
        Task<bool> SetDeviceOnlineAsync(DeviceOnlineRequest request);
    }
}

namespace VelraTro.Security.Hardware.Abstractions
{
    /// <summary>
    /// 考勤设备上行订阅服务基类
    /// </summary>
    public abstract class AttendanceSubscribeServiceBase : IDependency
    {
        private readonly IServiceProvider _provider;

        protected AttendanceSubscribeServiceBase(IServiceProvider provider)
        {
            _provider = provider;
        }

        private IAttendanceHandle Handle => (IAttendanceHandle)_provider.GetService(typeof(IAttendanceHandle));

        /// <summary>
        /// 订阅设备
        /// </summary>
        public Task SubscribeAsync(string sn) => SubscribeDeviceAsync(sn);

        protected abstract Task SubscribeDeviceAsync(string channel);

        protected Task<bool> WriteAsync(AttendanceItem item) => Handle.WriteAsync(item);

        protected Task<bool> WriteCommandResultAsync(CommandResult result) => Handle.WriteCommandResultAsync(result);

        protected Task<bool> SetDeviceOnlineAsync(DeviceOnlineRequest request) => Handle.SetDeviceOnlineAsync(request);
    }
}

namespace VelraTro.Security.Abstractions.Hardware
{
    /// <summary>
    /// 设备上线请求
    /// </summary>
    public class DeviceOnlineRequest
    {
        public string Channel { get; set; }
        public DateTime Time { get; set; }
        public DeviceType Type { get; set; }
    }
}
