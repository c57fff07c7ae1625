/*
 * Registers the HQVT driver with dependency injection. AddHQVT scans this assembly's exported
 * concrete classes and keeps those for which Implemented<IDependency>() holds. Each is registered
 * as a singleton under its direct base type. It then adds one shared MQTT client built from the
 * supplied connection settings. The assembly is located through an empty marker class and cached
 * on first use.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using System;
using System.Collections.Generic;
using System.Linq;
using VelraTro.Security.Hardware.HQVT;

namespace VelraTro.Hardware.HQVT
{
    /// <summary>
    /// Empty marker type. Its only use is to locate this assembly.
    /// </summary>
    internal class ThisAssembly
    {
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ServiceCollectionExtensions
    {
        static System.Reflection.Assembly _thisAssembly;
        static System.Reflection.Assembly ThisAssembly
        {
            get
            {
                // Lazy cache without locking. Concurrent first calls may each assign, but they
                // store the same assembly.
                if (_thisAssembly == null)
                    _thisAssembly = typeof(VelraTro.Hardware.HQVT.ThisAssembly).Assembly;
                return _thisAssembly;
            }
        }

        /// <summary>
        /// 注册 HQVT 设备驱动（下行服务、订阅服务与 MQTT 客户端）
        /// </summary>
        /// <param name="services">服务集合</param>
        /// <param name="server">MQTT 服务端地址</param>
        /// <param name="port">端口</param>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        public static IServiceCollection AddHQVT(this IServiceCollection services,
            string server, int port, string username, string password)
        {
            foreach (var type in ThisTypes())
                services.AddSingleton(type.BaseType, type);

            services.AddSingleton<MqttClientFactory>();
            // This factory runs on first resolve. As a singleton, one MQTTClient, and so one
            // broker connection, is shared by every consumer.
            services.AddSingleton<IMQTTClient>(p => new MQTTClient(p.GetRequiredService<IHostApplicationLifetime>(),
                p.GetRequiredService<MqttClientFactory>(), p.GetRequiredService<ILogger<MQTTClient>>(),
                server, port, username, password));
            return services;
        }

        static IEnumerable<Type> ThisTypes()
            => ThisAssembly.ExportedTypes
                .Where(t => t.IsClass && !t.IsAbstract && t.Implemented<VelraTro.Model.IDependency>());
    }
}
