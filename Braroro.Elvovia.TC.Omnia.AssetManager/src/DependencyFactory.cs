/*
 * Registers the asset manager's configuration, topology logic, core service, status map loader and
 * host controllers. Program hands this factory's Instance to the service chassis at start-up.
 */
namespace Braroro.Elvovia.TC.Omnia.AssetManager
{
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.AssetManager;
    using Braroro.Elvovia.TC.Libs.Abstractions.Config;
    using Braroro.Elvovia.TC.Libs.Abstractions.Hosting;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.StatusMap;
    using Braroro.Elvovia.TC.Omnia.AssetManager.Config;
    using Braroro.Elvovia.TC.Omnia.AssetManager.Controllers;
    using Braroro.Elvovia.TC.Omnia.AssetManager.Logic;

    internal sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {

        protected override void OnInitialize()
        {
            this.RegisterConfig<IAssetManagerConfig, AssetManagerConfig>();

            this.RegisterType<ITopologyManager, TopologyManager>();

            // CoreService is registered both as a hosted service and as the ICoreService
            // implementation used by other components.
            this.RegisterService<CoreService>();
            this.RegisterType<ICoreService, CoreService>();
            
            // Registered as a singleton, so every consumer of IStatusMapLoader receives the same
            // loader.
            this.RegisterTypeAsSingleton<IStatusMapLoader, StatusMapLoader>();

            this.RegisterHostController<AssetController>();
            this.RegisterHostController<StatusMapController>();
            this.RegisterHostController<MessageBrokerController>();
        }
    }
}
