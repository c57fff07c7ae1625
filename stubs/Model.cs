// 替身：代替 VelraTro 平台库 VelraTro.Model（标记接口与基础枚举）。
namespace VelraTro.Model
{
    /// <summary>
    /// 依赖注入标记接口
    /// </summary>
    public interface IDependency
    {
    }

    /// <summary>
    /// 请求标记接口
    /// </summary>
    public interface IRequest
    {
    }

    /// <summary>
    /// 响应标记接口
    /// </summary>
    public interface IResponse
    {
    }

    /// <summary>
    /// 民族（设备只认到“无”为止，其后的取值按“其他”下发）
    /// </summary>
    public enum Nation
    {
        其他,
        无,
        zzz少数民族
    }

    /// <summary>
    /// 性别
    /// </summary>
    public enum Gender
    {
        Male,
        Female
    }
}
