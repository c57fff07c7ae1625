using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraTro.Hardware.HQVT
{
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
                if (_thisAssembly == null)
                    _thisAssembly = typeof(VelraTro.Hardware.HQVT.ThisAssembly).Assembly;
                return _thisAssembly;
            }
        }

        static IEnumerable<Type> ThisTypes()
            => ThisAssembly.ExportedTypes
                .Where(t => t.IsClass && !t.IsAbstract && t.Implemented<VelraTro.Model.IDependency>());
    }
}
