// Stand-in for the maker's logging libraries: a static Logger written through Serilog.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Newtonsoft.Json;
using Serilog;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Trace(string message) => Log.Verbose(message);

        public static void Debug(string message) => Log.Debug(message);

        public static void Info(string message) => Log.Information(message);

        /// <summary>
        /// Repeats the message every five seconds until the token is cancelled.
        /// </summary>
        public static void Info(Func<string> message, CancellationToken cancellationToken)
        {
            Task.Run(async () =>
            {
                using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
                try
                {
                    while (await timer.WaitForNextTickAsync(cancellationToken)) Info(message());
                }
                catch (OperationCanceledException) { }
            });
        }

        public static void Warn(string message) => Log.Warning(message);

        public static void Warn(string message, Exception exception) => Log.Warning(exception, message);

        public static void Warn(Exception exception) => Log.Warning(exception, exception.Message);

        public static void Error(string message, Exception exception) => Log.Error(exception, message);
    }

    public static class LogExtensions
    {
        /// <summary>
        /// A readable form for the log: elapsed time of a stopwatch, the items of a collection, or
        /// any other value as JSON.
        /// </summary>
        public static string ToStringLog(this object value) => value switch
        {
            Stopwatch stopwatch => $"{stopwatch.Elapsed.TotalMilliseconds:F0} ms",
            IEnumerable items and not string => "[" + string.Join(", ", items.Cast<object>()) + "]",
            _ => JsonConvert.SerializeObject(value)
        };
    }
}

namespace Braroro.Elvovia.TC.Libs.Logging.Serilog
{
    using global::Serilog;

    public static class SerilogExtensions
    {
        public static IDependencyFactory UseSerilog(this IDependencyFactory factory)
        {
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();
            return factory;
        }
    }
}
