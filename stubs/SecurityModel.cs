// 替身：代替 VelraTro 平台库 VelraTro.Security.Model 与 VelraTro.Security.Model.Labor（安防实体）。
using System;
using VelraTro.Model;

namespace VelraTro.Security.Model
{
    /// <summary>
    /// 员工基础信息
    /// </summary>
    public class BaseEmployees
    {
        public long MessageId { get; set; }
        public string IDNum { get; set; }
    }

    /// <summary>
    /// 员工
    /// </summary>
    public class Employees : BaseEmployees
    {
        public string Name { get; set; }
        public Nation Nation { get; set; }
        public Gender Gender { get; set; }
        public DateTime Birthday { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string PhotoPath { get; set; }
        public long Pin { get; set; }
    }

    /// <summary>
    /// 员工查询条件
    /// </summary>
    public class QueryEmployeeInfo
    {
        public string EmployeePin { get; set; }
        public long Pin { get; set; }
    }

    /// <summary>
    /// 待下发的设备命令
    /// </summary>
    public class CommandItem
    {
        public long Id { get; set; }
        public string Command { get; set; }
        public DeviceSupportDataType DataType { get; set; }
        public DeviceType DeviceType { get; set; }
        public string FilePath { get; set; }
        public long Pin { get; set; }
        public string Table { get; set; }
        public string Version { get; set; }
        public string ProducerCode { get; set; }
        public string Model { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Md5 { get; set; }
    }

    /// <summary>
    /// 命令执行结果
    /// </summary>
    public class CommandResult
    {
        public long Id { get; set; }
        public string Sn { get; set; }
        public int ReturnCode { get; set; }
    }

    /// <summary>
    /// 考勤记录
    /// </summary>
    public class AttendanceItem
    {
        public string EmployeePin { get; set; }
        public string IDNum { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int Verify { get; set; }
        public int Workcode { get; set; }
        public decimal Temperature { get; set; }
        public string Sn { get; set; }
        public DateTime Time { get; set; }
        public AttendanceItemType Type { get; set; }
        public byte[] FileData { get; set; }
    }

    /// <summary>
    /// 考勤记录类型
    /// </summary>
    public enum AttendanceItemType
    {
        Attendance
    }

    /// <summary>
    /// 设备支持的数据类型
    /// </summary>
    public enum DeviceSupportDataType
    {
        Photo
    }

    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {
        Device,
        Face
    }
}

namespace VelraTro.Security.Model.Labor
{
    /// <summary>
    /// 劳务人员
    /// </summary>
    public class Personnel
    {
        public long Id { get; set; }
        public IDCard IDCard { get; set; }
        public string PhoneNum { get; set; }
        public string Mugshot { get; set; }
    }

    /// <summary>
    /// 身份证信息
    /// </summary>
    public class IDCard
    {
        public string IDNum { get; set; }
        public string Name { get; set; }
        public Nation Nation { get; set; }
        public Gender Gender { get; set; }
        public DateTime Birth { get; set; }
        public string Address { get; set; }
    }
}
