// Stand-in for the maker's dependency injection library: a Unity container behind the factory.
using System;
using System.Collections.Generic;
using Unity;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public interface IDependencyFactory
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;

        void RegisterTypeAsSingleton<TFrom, TTo>() where TTo : TFrom;

        void Initialize();

        T Resolve<T>();
    }

    /// <summary>
    /// What the other stand-ins reach through a factory: its container and the types that the
    /// chassis hosts.
    /// </summary>
    internal interface IContainerHolder
    {
        IUnityContainer Container { get; set; }

        List<Type> Services { get; }

        List<Type> Controllers { get; }
    }

    public abstract class DependencyFactoryBase<T> : IDependencyFactory, IContainerHolder where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();

        IUnityContainer IContainerHolder.Container { get; set; }

        List<Type> IContainerHolder.Services { get; } = new List<Type>();

        List<Type> IContainerHolder.Controllers { get; } = new List<Type>();

        protected abstract void OnInitialize();

        public void Initialize() => this.OnInitialize();

        public void RegisterType<TFrom, TTo>() where TTo : TFrom => this.Container().RegisterType<TFrom, TTo>();

        public void RegisterTypeAsSingleton<TFrom, TTo>() where TTo : TFrom => this.Container().RegisterSingleton<TFrom, TTo>();

        public TResolved Resolve<TResolved>() => this.Container().Resolve<TResolved>();
    }

    internal static class DependencyFactoryExtensions
    {
        internal static IUnityContainer Container(this IDependencyFactory factory) =>
            ((IContainerHolder)factory).Container ?? throw new InvalidOperationException("UseDependencyInjectionUnity() has not run");
    }
}

namespace Braroro.Elvovia.Libs.DependencyInjection.Unity
{
    using global::Unity;

    public static class UnityDependencyFactoryExtensions
    {
        public static IDependencyFactory UseDependencyInjectionUnity(this IDependencyFactory factory)
        {
            ((IContainerHolder)factory).Container = new UnityContainer();
            return factory;
        }
    }
}
