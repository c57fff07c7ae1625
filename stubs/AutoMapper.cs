// 替身：代替 VelraTro 平台库 VelraTro.AutoMapper（映射配置基类）。
using AutoMapper;

namespace VelraTro.AutoMapper
{
    /// <summary>
    /// 映射配置基类，构造时执行 Configure()
    /// </summary>
    public abstract class AutoMapperConfiguration : Profile
    {
        protected AutoMapperConfiguration()
        {
            Configure();
        }

        /// <summary>
        /// 创建映射
        /// </summary>
        public abstract void Configure();
    }
}
