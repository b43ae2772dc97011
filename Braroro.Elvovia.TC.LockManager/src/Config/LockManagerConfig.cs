/*
 * Settable implementation of the lock manager settings, tagged with the LockManager config section
 * name.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.LockManager.Config
{
    [ConfigSection("LockManager")]
    public class LockManagerConfig : ILockManagerConfig
    {
        public TimerOptions Timer { get; set; }

        public int CheckPeriod { get; set; }
    }
}
