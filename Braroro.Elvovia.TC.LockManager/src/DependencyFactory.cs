/*
 * Wires this service's dependencies: the config binding and the hosted service.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.LockManager.Config;

namespace Braroro.Elvovia.TC.LockManager
{
    public class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            // Maps the settings interface to the attributed config class so CoreService receives
            // it through its constructor.
            this.RegisterConfig<ILockManagerConfig, LockManagerConfig>();

            this.RegisterService<CoreService>();
        }
    }
}
