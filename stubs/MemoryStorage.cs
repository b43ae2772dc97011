// Stand-in for the maker's memory storage libraries: one Redis hash per type, read and written
// through StackExchange.Redis, each record kept as JSON under its key.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using StackExchange.Redis;
using Unity;

namespace Braroro.Elvovia.TC.Libs.MemoryStorage
{
    public interface IMemoryStorageTypedProvider<T>
    {
        long Count { get; }

        T Get(string key);

        List<T> GetAll();

        void Set(T item);

        void Set(IEnumerable<T> items);

        void Delete(T item);

        void DeleteAll();
    }

    public static class MemoryStorageExtensions
    {
        public static IDependencyFactory UseMemoryStorage(this IDependencyFactory factory)
        {
            factory.Container().RegisterType(typeof(IMemoryStorageTypedProvider<>), typeof(RedisStorageProvider<>));
            return factory;
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange
{
    using global::StackExchange.Redis;

    public static class StackExchangeExtensions
    {
        /// <summary>
        /// Connects, on first use, to the Redis server that the "Redis" setting names.
        /// </summary>
        public static IDependencyFactory UseStackExchange(this IDependencyFactory factory)
        {
            factory.Container().RegisterFactory<IConnectionMultiplexer>(
                c => ConnectionMultiplexer.Connect(c.Resolve<IConfiguration>()["Redis"]), FactoryLifetime.Singleton);
            return factory;
        }
    }

    internal class RedisStorageProvider<T> : IMemoryStorageTypedProvider<T>
    {
        /// <summary>
        /// Records are keyed by the first of these properties that their type has.
        /// </summary>
        private static readonly PropertyInfo KeyProperty = new[] { "Uid", "Code", "DetectionUnitUid" }
            .Select(typeof(T).GetProperty).FirstOrDefault(p => p != null);

        private readonly IDatabase database;
        private readonly RedisKey hash = typeof(T).Name;

        public RedisStorageProvider(IConnectionMultiplexer redis)
        {
            this.database = redis.GetDatabase();
        }

        public long Count => this.database.HashLength(this.hash);

        public virtual T Get(string key) => key == null ? default : Parse(this.database.HashGet(this.hash, key));

        public List<T> GetAll() => this.database.HashValues(this.hash).Select(Parse).ToList();

        public void Set(T item) => this.database.HashSet(this.hash, KeyOf(item), JsonConvert.SerializeObject(item));

        public void Set(IEnumerable<T> items)
        {
            var entries = items.Select(i => new HashEntry(KeyOf(i), JsonConvert.SerializeObject(i))).ToArray();
            if (entries.Length > 0) this.database.HashSet(this.hash, entries);
        }

        public void Delete(T item) => this.database.HashDelete(this.hash, KeyOf(item));

        public void DeleteAll() => this.database.KeyDelete(this.hash);

        private static string KeyOf(T item) => KeyProperty.GetValue(item)?.ToString();

        private static T Parse(RedisValue value) => value.IsNull ? default : JsonConvert.DeserializeObject<T>(value);
    }
}
