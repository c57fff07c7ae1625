// 替身：代替 VelraTro 平台库 VelraTro.Json（序列化设置）。
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VelraTro.Json
{
    /// <summary>
    /// 序列化常量
    /// </summary>
    public static class Constant
    {
        /// <summary>
        /// 驼峰命名的序列化设置（保留 [JsonProperty] 指定的名称）
        /// </summary>
        public static JsonSerializerSettings CacheSerializerSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };
    }
}
