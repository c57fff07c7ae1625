// 替身：代替 VelraTro 平台库的扩展方法（VelraTro 与 System 命名空间下，调用方无需新增 using）。
using System;
using System.Collections;
using VelraTro.Common;

namespace VelraTro
{
    /// <summary>
    /// 对象扩展
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 是否有值（null、空白字符串、空集合均为 false）
        /// </summary>
        public static bool HasVal(this object value) => value switch
        {
            null => false,
            string text => !string.IsNullOrWhiteSpace(text),
            IEnumerable items => items.GetEnumerator().MoveNext(),
            _ => true
        };

        /// <summary>
        /// 转换为 long，无法转换时为 0
        /// </summary>
        public static long ToLong(this string value) => long.TryParse(value?.Trim(), out var result) ? result : 0;

        /// <summary>
        /// 转换为目标类型（同 ConvertHelper.Convert）
        /// </summary>
        public static T Convert<T>(this object source) => ConvertHelper.Convert<T>(source);
    }
}

namespace System
{
    /// <summary>
    /// 类型与字符串扩展
    /// </summary>
    public static class VelraTroExtensions
    {
        // 图片地址的基础地址（相对路径据此补全）
        private static readonly Uri _imageBaseAddress = new Uri("http://localhost/");

        /// <summary>
        /// 类型是否实现（或继承）T
        /// </summary>
        public static bool Implemented<T>(this Type type) => typeof(T).IsAssignableFrom(type);

        /// <summary>
        /// 是否为有效的 Base64 字符串
        /// </summary>
        public static bool IsBase64String(this string value)
            => !string.IsNullOrWhiteSpace(value) && Convert.TryFromBase64String(value, new byte[value.Length], out _);

        /// <summary>
        /// 图片的绝对地址（相对路径按基础地址补全，绝对地址原样返回）
        /// </summary>
        public static string ImageAbsoluteUri(this string path)
        {
            if (string.IsNullOrWhiteSpace(path) || Uri.IsWellFormedUriString(path, UriKind.Absolute)) return path;
            return new Uri(_imageBaseAddress, path.TrimStart('/')).AbsoluteUri;
        }
    }
}
