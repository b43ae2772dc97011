// Stand-in for the maker's hosting libraries: the controller base and the microservice chassis,
// which runs a factory's hosted services and controllers on ASP.NET Core.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.DependencyInjection.Unity;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataLayer;
using Braroro.Elvovia.TC.Libs.DataLayer.Archive;
using Braroro.Elvovia.TC.Libs.DataLayer.AssetAssociation;
using Braroro.Elvovia.TC.Libs.DataLayer.Lock;
using Braroro.Elvovia.TC.Libs.DataLayer.Topology;
using Braroro.Elvovia.TC.Libs.Logging.Serilog;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;

namespace Braroro.Elvovia.TC.Libs.Hosting.AspNetCore
{
    public abstract class HostedControllerBase : ControllerBase
    {
        protected ActionResult<string> OnPing() => $"pong {DateTime.UtcNow:O}";

        /// <summary>
        /// 200 with the value, 404 for null, 500 with the message of an exception.
        /// </summary>
        protected ActionResult GetResult<T>(Func<T> getValue)
        {
            try
            {
                var value = getValue();
                return value == null ? this.NotFound() : this.Ok(value);
            }
            catch (Exception ex)
            {
                return this.StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// A JSON element of the request body becomes a string, number, boolean or null; an object
        /// or array stays as its JSON text.
        /// </summary>
        protected object ConvertJson(object value) => value is not JsonElement element ? value : element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Number => element.TryGetInt64(out var number) ? number : element.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => element.GetRawText()
        };
    }
}

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        /// <summary>
        /// Reads the service's appsettings.json (then the environment and the arguments), sets the
        /// libraries up on the factory, initializes it and runs its hosted services and controllers
        /// at the URL of the "Urls" setting until the process is stopped.
        /// </summary>
        public static async Task Main(IDependencyFactory factory, string[] args = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            factory.UseDependencyInjectionUnity().UseSerilog().UseAbstractions().UseMemoryStorage().UseStackExchange();

            var container = factory.Container();
            var archive = new JsonArchive(System.IO.Path.Combine(AppContext.BaseDirectory, builder.Configuration["Archive"]));
            container.RegisterInstance<IConfiguration>(builder.Configuration)
                .RegisterInstance<IAssetAgent>(archive).RegisterInstance<IAssetAssociationAgent>(archive)
                .RegisterInstance<ITopologyAgent>(archive).RegisterInstance<ILockAgent>(archive)
                .RegisterSingleton<IStatusMap, StatusMap.StatusMap>()
                .RegisterType<IMessageBroker, InProcessMessageBroker>();
            factory.Initialize();

            var holder = (IContainerHolder)factory;
            foreach (var service in holder.Services)
            {
                builder.Services.AddSingleton(s => (IHostedService)container.Resolve(service));
            }

            builder.Services.AddSingleton<IControllerActivator>(new ContainerControllerActivator(container));
            builder.Services.AddControllers()
                .AddJsonOptions(o => o.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter()))
                .ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new HostControllerFeatureProvider(holder.Controllers)));

            var app = builder.Build();
            app.MapControllers();
            await app.RunAsync();
        }

        /// <summary>
        /// Adds the registered controllers, which ASP.NET's discovery skips when they are internal.
        /// </summary>
        private sealed class HostControllerFeatureProvider(List<Type> controllers) : IApplicationFeatureProvider<ControllerFeature>
        {
            public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature) =>
                controllers.Select(c => c.GetTypeInfo()).Except(feature.Controllers).ToList().ForEach(feature.Controllers.Add);
        }

        private sealed class ContainerControllerActivator(IUnityContainer container) : IControllerActivator
        {
            public object Create(ControllerContext context) => container.Resolve(context.ActionDescriptor.ControllerTypeInfo.AsType());

            public void Release(ControllerContext context, object controller) { }
        }
    }
}
