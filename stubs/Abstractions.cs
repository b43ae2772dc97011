// Stand-in for the maker's abstractions library: configuration sections, hosted services with a
// timer, the registrations that the chassis hosts, and the validation exception.
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Unity;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }

    public static class AbstractionsExtensions
    {
        public static IDependencyFactory UseAbstractions(this IDependencyFactory factory)
        {
            // The abstractions have no services of their own to register in the stand-in.
            return factory;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    public static class ConfigExtensions
    {
        /// <summary>
        /// Binds the configuration section named by the class's [ConfigSection] and registers the
        /// bound instance under the interface.
        /// </summary>
        public static void RegisterConfig<TI, T>(this IDependencyFactory factory) where T : TI, new()
        {
            var container = factory.Container();
            var section = typeof(T).GetCustomAttribute<ConfigSectionAttribute>().Name;
            container.RegisterInstance<TI>(container.Resolve<IConfiguration>().GetSection(section).Get<T>() ?? new T());
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public class TimerOptions
    {
        public TimeSpan DueTime { get; set; }

        public TimeSpan Period { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;

    public abstract class HostedServiceBase : IHostedService, IDisposable
    {
        private Timer timer;

        protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

        protected virtual void OnTimerElapsed(object state) { }

        protected void StartTimer(TimerOptions options)
        {
            this.timer = new Timer(this.OnTimerElapsed, null, options.DueTime, options.Period);
        }

        public Task StartAsync(CancellationToken cancellationToken) => this.ExecuteAsync(cancellationToken);

        public Task StopAsync(CancellationToken cancellationToken)
        {
            this.timer?.Change(Timeout.Infinite, Timeout.Infinite);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) this.timer?.Dispose();
        }
    }

    public static class ServiceHostingExtensions
    {
        /// <summary>
        /// The chassis runs T, one instance, as a hosted service.
        /// </summary>
        public static void RegisterService<T>(this IDependencyFactory factory) where T : IHostedService
        {
            factory.Container().RegisterSingleton<T>();
            ((IContainerHolder)factory).Services.Add(typeof(T));
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Hosting
{
    using Microsoft.AspNetCore.Mvc;

    public static class HostingExtensions
    {
        /// <summary>
        /// The chassis serves T as a controller, public or not.
        /// </summary>
        public static void RegisterHostController<T>(this IDependencyFactory factory) where T : ControllerBase
        {
            ((IContainerHolder)factory).Controllers.Add(typeof(T));
        }
    }
}
