/*
 * Turns employee and device operations for the HQVT attendance hardware into JSON requests sent
 * over MQTT. The PushAsync, DeleteAsync and ClearAsync overrides publish a request right away to
 * the device topic built from the channel. AddOrUpdateUserAsync, DeleteUserAsync and
 * ClearDataAsync publish nothing: they only build CommandItem records holding the serialized
 * request, its MD5 and the device model data. The parameterless PushAsync publishes the command
 * items the attendance handle returns for a channel. The constructor links the handle back to this
 * service, so each holds a reference to the other.
 */
using VelraTro.Model;
using VelraTro.Json;
using VelraTro.Security.Hardware.HQVT.Request;
using VelraTro.Security.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraTro.Security.Model.Labor;
using VelraTro.Common;

namespace VelraTro.Security.Hardware.HQVT
{
    /// <summary>
    /// HQVT设备服务实现
    /// </summary>
    /// <remarks>
    /// 功能特性：
    /// 1. 通过MQTT下发命令
    /// 2. 生成设备命令项
    /// </remarks>
    [HardwareProducer("HQVT")]
    [HardwareVersion("1.28")]
    public class AttendanceService : AttendanceServiceBase
    {
        private readonly IMQTTClient _client;
        private readonly IAttendanceHandle _handle;
        private readonly ILogger _logger;


        /// <summary>
        /// Device topic template: channel "ABC123" becomes "mqtt/face/ABC123". Every publish in
        /// this class formats it the same way.
        /// </summary>
        private const string _publishTopicNameFormat = "mqtt/face/{0}";

        public AttendanceService(ILoggerFactory loggerFactory, IAttendanceHandle handle, IMQTTClient client)
            : base(loggerFactory)
        {
            _client = client;
            _logger = loggerFactory.CreateLogger<AttendanceService>();
            _handle = handle;
            // Registers this instance as the handle's downstream service, so once construction
            // finishes the handle can reach this service.
            _handle.DownstreamService = this;
        }


        /// <summary>
        /// 推送员工数据到客户端设备
        /// </summary>
        /// <param name="channel">设备序列号</param>
        /// <param name="item">员工实体</param>
        public override async Task<bool> PushAsync(string channel, Employees item)
        {
            // The whole employee is mapped to the push request, so MessageId is whatever the
            // mapping produces. AddOrUpdateUserAsync instead overwrites it with a fresh id.
            var request = ConvertHelper.Convert<PushUserRequest>(item);


            var publishTopicName = string.Format(_publishTopicNameFormat, channel);

            return await _client.PublishAsync(publishTopicName, request);
        }

        /// <summary>
        /// 推送待下发的命令到客户端设备
        /// </summary>
        /// <param name="channel">设备序列号</param>
        public override async Task<bool> PushAsync(string channel)
        {
            var datas = await _handle.GetCommandItemListAsync(channel);
            // A missing or empty command list counts as success: nothing is published and true is
            // returned.
            if (!datas.HasVal()) return true;

            var publishTopicName = string.Format(_publishTopicNameFormat, channel);

            var output = true;
            foreach (var data in datas)
            {
                // Items without a value are skipped and do not change the result.
                if (!data.HasVal()) continue;

                // On bool, &= does not short-circuit, so every remaining item is still published
                // after a failure. The result is false if any publish failed; for example, results
                // true, false, true give false.
                output &= await _client.PublishAsync(publishTopicName, data);
            }

            return output;
        }

        /// <summary>
        /// 发送删除员工命令到客户端设备
        /// </summary>
        /// <param name="channel">设备序列号</param>
        /// <param name="item">员工实体</param>
        public override async Task<bool> DeleteAsync(string channel, BaseEmployees item)
        {
            // Unlike DeleteUserAsync, this reuses the employee's own MessageId and identifies the
            // user by IDNum.
            var request = new DeleteUserRequest
            {
                MessageId = item.MessageId.ToString(),
                Info = new DeleteUserItem
                {
                    CustomId = item.IDNum
                }
            };

            var publishTopicName = string.Format(_publishTopicNameFormat, channel);

            return await _client.PublishAsync(publishTopicName, request);
        }

        /// <summary>
        /// 发送清除全部员工命令到客户端设备
        /// </summary>
        /// <param name="channel">设备序列号</param>
        public override async Task<bool> ClearAsync(string channel, long messageId)
        {
            // The caller supplies the message id. The ClearUserItem has no properties set here.
            var request = new ClearUserRequest
            {
                MessageId = messageId.ToString(),
                Info = new ClearUserItem()
            };

            var publishTopicName = string.Format(_publishTopicNameFormat, channel);

            return await _client.PublishAsync(publishTopicName, request);
        }

        /// <summary>
        /// 添加或更新用户信息
        /// </summary>
        /// <param name="item">员工信息</param>
        /// <returns>命令项数组</returns>
        public override Task<IEnumerable<CommandItem>> AddOrUpdateUserAsync(Employees item)
        {
            // One snowflake id serves as both the request MessageId and the CommandItem Id, so the
            // stored command and the message it carries share one identifier.
            var id = SnowflakeHelper.GetId();
            var request = ConvertHelper.Convert<PushUserRequest>(item);
            request.MessageId = id.ToString();

            // This string is stored as Command and is also the input to Md5 below, so changing the
            // serializer settings changes both.
            var result = JsonConvert.SerializeObject(request, Constant.CacheSerializerSettings);

            return Task.FromResult<IEnumerable<CommandItem>>(new List<CommandItem>
            {
                new CommandItem
                {
                    // The command is built synchronously and wrapped in a completed task. The list
                    // always holds exactly one item.
                    Id = id,
                    Command = result,
                    DataType = DeviceSupportDataType.Photo,
                    DeviceType = DeviceType.Device,
                    FilePath = item.PhotoPath,
                    Pin = item.Pin,
                    Table = "USERINFO",
                    Version = DeviceModel.Version,
                    ProducerCode = DeviceModel.ProducerCode,
                    Model = DeviceModel.Id,
                    Type = "Update",
                    Description = "更新或新增设备上的员工信息",
                    Md5 = DEncrypt.MD5.Encrypt(result)
                }
            });
        }

        /// <summary>
        /// 删除用户信息
        /// </summary>
        /// <param name="query">查询信息</param>
        /// <returns>命令项</returns>
        public override Task<CommandItem> DeleteUserAsync(QueryEmployeeInfo query)
        {
            var id = SnowflakeHelper.GetId();
            // The device user key is EmployeePin when HasVal holds for it, otherwise Pin as text,
            // trimmed. For example, EmployeePin " A12 " gives "A12"; no EmployeePin and Pin 42
            // gives "42".
            var request = new DeleteUserRequest { MessageId = id.ToString(), Info = new DeleteUserItem { CustomId = (query.EmployeePin.HasVal() ? query.EmployeePin : query.Pin.ToString())?.Trim() } };
            var result = JsonConvert.SerializeObject(request, Constant.CacheSerializerSettings);

            // FilePath is empty because a delete carries no photo, while Pin still records the
            // queried employee.
            return Task.FromResult(new CommandItem
            {
                Id = id,
                Command = result,
                DataType = DeviceSupportDataType.Photo,
                DeviceType = DeviceType.Device,
                FilePath = string.Empty,
                Pin = query.Pin,
                Table = "USERINFO",
                Version = DeviceModel.Version,
                ProducerCode = DeviceModel.ProducerCode,
                Model = DeviceModel.Id,
                Type = "Delete",
                Description = "删除设备上的员工信息",
                Md5 = DEncrypt.MD5.Encrypt(result)
            });
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        /// <returns>命令项</returns>
        public override Task<CommandItem> ClearDataAsync()
        {
            var id = SnowflakeHelper.GetId();
            var request = new ClearUserRequest { MessageId = id.ToString(), Info = new ClearUserItem() };
            var result = JsonConvert.SerializeObject(request, Constant.CacheSerializerSettings);

            return Task.FromResult(new CommandItem
            {
                Id = id,
                Command = result,
                DataType = DeviceSupportDataType.Photo,
                DeviceType = DeviceType.Device,
                FilePath = string.Empty,
                Pin = 0,
                Table = "DATA",
                Version = DeviceModel.Version,
                ProducerCode = DeviceModel.ProducerCode,
                Model = DeviceModel.Id,
                Type = "Clear",
                Description = "清除全部数据",
                Md5 = DEncrypt.MD5.Encrypt(result)
            });
        }
    }
}
