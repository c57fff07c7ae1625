// 替身：代替 VelraTro 平台库 VelraTro.Common（对象转换、雪花 ID、MD5）。
using AutoMapper;
using System;
using System.Linq;
using System.Text;
using VelraTro.AutoMapper;

namespace VelraTro.Common
{
    /// <summary>
    /// 对象转换（由已加载程序集中全部 AutoMapperConfiguration 子类构建的映射器）
    /// </summary>
    public static class ConvertHelper
    {
        private static readonly Lazy<IMapper> _mapper = new Lazy<IMapper>(() =>
        {
            var stubName = typeof(AutoMapperConfiguration).Assembly.GetName().Name;
            var profiles = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == stubName))
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(AutoMapperConfiguration)));
            return new MapperConfiguration(cfg =>
            {
                cfg.AllowNullCollections = true;
                foreach (var profile in profiles) cfg.AddProfile(profile);
            }).CreateMapper();
        });

        /// <summary>
        /// 转换为目标类型
        /// </summary>
        public static T Convert<T>(object source) => _mapper.Value.Map<T>(source);
    }

    /// <summary>
    /// 雪花 ID：41 位毫秒时间、10 位机器、12 位序列
    /// </summary>
    public static class SnowflakeHelper
    {
        private static readonly DateTime _epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly object _lock = new object();
        private static long _lastTime;
        private static long _sequence;
        private const long _workerId = 1;

        /// <summary>
        /// 生成唯一递增的 ID
        /// </summary>
        public static long GetId()
        {
            lock (_lock)
            {
                var time = (long)(DateTime.UtcNow - _epoch).TotalMilliseconds;
                if (time <= _lastTime)
                {
                    time = _lastTime;
                    _sequence = (_sequence + 1) & 0xFFF;
                    if (_sequence == 0) time++;
                }
                else
                {
                    _sequence = 0;
                }

                _lastTime = time;
                return (time << 22) | (_workerId << 12) | _sequence;
            }
        }
    }

    /// <summary>
    /// 加密
    /// </summary>
    public static class DEncrypt
    {
        /// <summary>
        /// MD5 摘要
        /// </summary>
        public static class MD5
        {
            /// <summary>
            /// UTF-8 文本的 MD5（十六进制）
            /// </summary>
            public static string Encrypt(string text)
                => System.Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
