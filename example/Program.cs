// 替身：代替 VelraTro 平台宿主。注册 HQVT 插件，实现 IAttendanceHandle（每台设备一个待下发命令队列，
// 打印收到的考勤记录、命令结果与上线设备），订阅设置 Device 指定的设备，并把键入的命令交给下行服务。
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraTro.Common;
using VelraTro.Security.Abstractions.Hardware;
using VelraTro.Security.Hardware;
using VelraTro.Security.Hardware.Abstractions;
using VelraTro.Security.Model;

// Builds a host from configuration, with MQTT settings and a console handler registered as the
// attendance handle, then starts it, subscribes the configured device and reads console lines
// until input ends. Each line is dispatched on its first word and word count. Push, delete, clear
// and send call the downstream service directly. Add, remove and wipe build commands and queue
// them in the handler, and GetCommandItemListAsync later drains that queue per device.
var builder = Host.CreateApplicationBuilder(args);
var mqtt = builder.Configuration.GetSection("MQTT");
builder.Services.AddSingleton<IAttendanceHandle, ConsoleAttendanceHandle>();
// Port falls back to 1883 when MQTT:Port is missing.
builder.Services.AddHQVT(mqtt["Server"], mqtt.GetValue("Port", 1883), mqtt["Username"], mqtt["Password"]);

using var host = builder.Build();
await host.StartAsync();

var device = builder.Configuration["Device"];
await host.Services.GetRequiredService<AttendanceSubscribeServiceBase>().SubscribeAsync(device);
var service = host.Services.GetRequiredService<AttendanceServiceBase>();
// The cast holds because the handle is registered as a ConsoleAttendanceHandle singleton, so the
// loop queues into the same instance the services use.
var handle = (ConsoleAttendanceHandle)host.Services.GetRequiredService<IAttendanceHandle>();

const string usage = "命令: push <idnum> <name> [photo] | delete <idnum> | clear | add <idnum> <name> [photo] | remove <idnum> | wipe | send";
Console.WriteLine(usage);

// Callers match only at 3 or 4 words, so indexes 1 and 2 exist, and ElementAtOrDefault leaves
// PhotoPath null when there are just 3 words.
Employees Employee(string[] words) => new Employees
{
    MessageId = SnowflakeHelper.GetId(),
    IDNum = words[1],
    Name = words[2],
    PhotoPath = words.ElementAtOrDefault(3)
};

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Matching is on the pair (first word, count): "push 42 Ann" is ("push", 3) and runs; "push
    // 42" is ("push", 2) and prints usage; a blank line is (null, 0) and also prints usage.
    object result = (words.FirstOrDefault(), words.Length) switch
    {
        ("push", 3 or 4) => await service.PushAsync(device, Employee(words)),
        ("delete", 2) => await service.DeleteAsync(device, new BaseEmployees { MessageId = SnowflakeHelper.GetId(), IDNum = words[1] }),
        ("clear", 1) => await service.ClearAsync(device, SnowflakeHelper.GetId()),
        ("add", 3 or 4) => handle.Enqueue(device, await service.AddOrUpdateUserAsync(Employee(words))),
        ("remove", 2) => handle.Enqueue(device, new[] { await service.DeleteUserAsync(new QueryEmployeeInfo { EmployeePin = words[1] }) }),
        ("wipe", 1) => handle.Enqueue(device, new[] { await service.ClearDataAsync() }),
        ("send", 1) => await service.PushAsync(device),
        _ => usage
    };
    Console.WriteLine(result);
}

await host.StopAsync();

/// <summary>
/// 宿主侧的考勤处理：待下发命令队列，并打印设备上报的内容
/// </summary>
internal class ConsoleAttendanceHandle : IAttendanceHandle
{
    private readonly ConcurrentDictionary<string, ConcurrentQueue<string>> _queues = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

    public AttendanceServiceBase DownstreamService { get; set; }

    /// <summary>
    /// 命令入队，返回设备待下发的命令数
    /// </summary>
    public string Enqueue(string sn, IEnumerable<CommandItem> items)
    {
        // GetOrAdd creates a device's queue on its first enqueue.
        var queue = _queues.GetOrAdd(sn, _ => new ConcurrentQueue<string>());
        foreach (var item in items) queue.Enqueue(item.Command);
        // The count includes commands queued earlier that have not yet been drained.
        return $"已入队，待下发 {queue.Count} 条";
    }

    public Task<IEnumerable<string>> GetCommandItemListAsync(string sn)
    {
        var commands = new List<string>();
        // An unknown device yields an empty list; dequeuing removes each returned command, so a
        // command is handed out in only one call.
        if (_queues.TryGetValue(sn, out var queue))
        {
            while (queue.TryDequeue(out var command)) commands.Add(command);
        }

        return Task.FromResult<IEnumerable<string>>(commands);
    }

    public Task<bool> WriteAsync(AttendanceItem item)
    {
        // Photo size prints 0 when FileData is null.
        Console.WriteLine($"考勤记录 -> 设备: {item.Sn}, 姓名: {item.Name}, 证件号: {item.IDNum}, 时间: {item.Time:yyyy-MM-dd HH:mm:ss}, 状态: {item.Status}, 照片: {item.FileData?.Length ?? 0} 字节");
        return Task.FromResult(true);
    }

    public Task<bool> WriteCommandResultAsync(CommandResult result)
    {
        Console.WriteLine($"命令结果 -> 设备: {result.Sn}, Id: {result.Id}, ReturnCode: {result.ReturnCode}");
        return Task.FromResult(true);
    }

    public Task<bool> SetDeviceOnlineAsync(DeviceOnlineRequest request)
    {
        Console.WriteLine($"设备上线 -> 设备: {request.Channel}, 时间: {request.Time:yyyy-MM-dd HH:mm:ss}, 类型: {request.Type}");
        return Task.FromResult(true);
    }
}
