/*
 * Registers the view model and manager implementations behind their interfaces when the factory
 * initializes. The main window view model and the status map manager use RegisterTypeAsSingleton,
 * and the other two use RegisterType.
 */
using StatusMapViewer.Business;
using Braroro.Elvovia.Libs.DependencyInjection;
using RedisItemViewer.ViewModel;
using StatusMapViewer.ViewModel;

namespace StatusMapViewer
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            RegisterTypeAsSingleton<IMainWindowViewModel, MainWindowViewModel>();
            RegisterType<IDetailWindowViewModel, DetailWindowViewModel>();
            RegisterTypeAsSingleton<IStatusMapManager, StatusMapManager>();
            RegisterType<IOpenKmlManager, OpenKmlManager>();
        }
    }
}
