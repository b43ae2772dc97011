// Stand-in for the maker's libraries that only the viewer sets up on its factory.
using System;
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Unity;

namespace Braroro.Elvovia.TC.Libs.Config.Json
{
    public static class JsonConfigExtensions
    {
        /// <summary>
        /// The configuration is the appsettings.json beside the program.
        /// </summary>
        public static IDependencyFactory UseJsonConfigAdapter(this IDependencyFactory factory)
        {
            factory.Container().RegisterInstance<IConfiguration>(new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build());
            return factory;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Json.Newtonsoft
{
    public static class JsonNewtonsoftExtensions
    {
        // The stand-ins call Newtonsoft.Json directly: there is no JSON service to register.
        public static IDependencyFactory UseJsonNewtonsoft(this IDependencyFactory factory) => factory;
    }
}

namespace Braroro.Elvovia.Libs.IO
{
    public static class IOExtensions
    {
        // The viewer's files are written with System.IO: there is no IO service to register.
        public static IDependencyFactory UseIO(this IDependencyFactory factory) => factory;
    }
}

namespace Braroro.Elvovia.Libs.Serialization
{
    public static class SerializationExtensions
    {
        // Nothing that the viewer runs serializes through this library: there is nothing to register.
        public static IDependencyFactory UseSerialization(this IDependencyFactory factory) => factory;

        // No protocol is spoken in the stand-ins: there is nothing to register.
        public static IDependencyFactory UseProtocolSerializer(this IDependencyFactory factory) => factory;
    }
}
