/*
 * Runs a recurring job that asks the lock agent to update locks using the configured check period.
 * ExecuteAsync only starts the base timer and returns, and each timer callback performs one
 * logged, serialized update attempt.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataLayer.Lock;
using Braroro.Elvovia.TC.LockManager.Config;

namespace Braroro.Elvovia.TC.LockManager
{
    public class CoreService : HostedServiceBase
    {
        private readonly ILockManagerConfig lockManagerConfig;

        private readonly ILockAgent lockAgent;

        /// <summary>
        /// Private monitor so overlapping timer callbacks run the update one at a time; a later
        /// tick waits for the current one.
        /// </summary>
        private readonly object mylock = new object();

        public CoreService(ILockManagerConfig lockManagerConfig, ILockAgent lockAgent)
        {
            this.lockAgent = lockAgent ?? throw new ArgumentNullException(nameof(lockAgent));
            this.lockManagerConfig = lockManagerConfig ?? throw new ArgumentNullException(nameof(lockManagerConfig));
        }

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Nothing is awaited: the task completes at once and the recurring work is left to the
            // timer callback.
            StartTimer(lockManagerConfig.Timer);

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            lock (mylock)
            {
                try
                {
                    Logger.Info("Work has been started...");

                    // A false result just means no lock was updated; it is logged, not treated as
                    // an error.
                    bool result = lockAgent.UpdateLock(lockManagerConfig.CheckPeriod);

                    if(result)
                        Logger.Info("Updated Lock");
                    else
                        Logger.Info("no updated any lock");
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed so they do not propagate out of the
                    // callback; the finally line logs completion either way.
                    Logger.Error("Error while accomplishing the task", ex);
                }
                finally
                {
                    Logger.Info("Work has been done");
                }
            }
        }


    }
}
