/*
 * Settings contract: timer options and check period handed to the lock-updating service.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.LockManager.Config
{
    public interface ILockManagerConfig
    {
        TimerOptions Timer { get; }
        int CheckPeriod { get; }
    }
}
