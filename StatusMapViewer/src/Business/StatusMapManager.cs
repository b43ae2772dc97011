/*
 * Get and Clear take a Type known only at run time, so Call looks up the private static generic
 * GetAll or DeleteAll by name, closes it over that type and invokes it. Each of those then
 * resolves the typed provider again from DependencyFactory.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Braroro.Elvovia.TC.Libs.MemoryStorage;

namespace StatusMapViewer.Business
{
    public interface IStatusMapManager
    {
        List<object> Get(Type type);

        void Clear(Type type);
    }

    /// <summary>
    /// Reads and clears the records of a type in the status map, through the memory storage's
    /// provider for that type.
    /// </summary>
    public class StatusMapManager : IStatusMapManager
    {
        public List<object> Get(Type type) => (List<object>)Call(nameof(GetAll), type);

        public void Clear(Type type) => Call(nameof(DeleteAll), type);

        private static object Call(string method, Type type) =>
            typeof(StatusMapManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(type).Invoke(null, null);

        /// <summary>
        /// Casting each record to object lets one list type serve every T.
        /// </summary>
        private static List<object> GetAll<T>() => Provider<T>().GetAll().Cast<object>().ToList();

        private static object DeleteAll<T>()
        {
            Provider<T>().DeleteAll();
            return null;
        }

        private static IMemoryStorageTypedProvider<T> Provider<T>() => DependencyFactory.Instance.Resolve<IMemoryStorageTypedProvider<T>>();
    }
}
