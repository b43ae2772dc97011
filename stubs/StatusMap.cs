// Stand-in for the maker's status map library: the status map's record types kept in Redis.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange;
using Braroro.Elvovia.TC.Libs.StatusMap.Command;
using StackExchange.Redis;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        IMemoryStorageTypedProvider<Asset> Asset { get; }

        IMemoryStorageTypedProvider<Arc> Arc { get; }

        IMemoryStorageTypedProvider<ArcGeometry> ArcGeometry { get; }

        IMemoryStorageTypedProvider<Node> Node { get; }

        IMemoryStorageTypedProvider<LogicalNode> LogicalNode { get; }

        IMemoryStorageTypedProvider<DetectionUnitLogicalNode> DetectionUnitLogicalNode { get; }

        IMemoryStorageTypedProvider<Path> Path { get; }

        void Lock();

        void Unlock();
    }

    public interface IStatusMapLoader
    {
        void Process(StatusMapLoadCommand command);
    }

    public static class StatusMapExtensions
    {
        /// <summary>
        /// A stored asset of one of the types is associated with the asset when one of its
        /// parameter values is the Uid or the ExternalKey of the asset as stored.
        /// </summary>
        public static List<Asset> GetAssociatedAssets(this IMemoryStorageTypedProvider<Asset> assets, Asset asset, AssetType[] types)
        {
            var stored = assets.Get(string.IsNullOrEmpty(asset.Uid) ? asset.ExternalKey : asset.Uid) ?? asset;
            var keys = new[] { stored.Uid, stored.ExternalKey }.Where(k => !string.IsNullOrEmpty(k)).ToList();
            return assets.GetAll().Where(a => types.Contains(a.Type) && a.Parameters.Any(p => keys.Contains(p?.Value?.ToString()))).ToList();
        }
    }

    internal class StatusMap : IStatusMap
    {
        /// <summary>
        /// Lock() waits for the previous holder's Unlock(), so that loads of one process run one at
        /// a time; reads do not wait for it.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1);

        public StatusMap(IConnectionMultiplexer redis)
        {
            this.Asset = new AssetStorageProvider(redis);
            this.Arc = new RedisStorageProvider<Arc>(redis);
            this.ArcGeometry = new RedisStorageProvider<ArcGeometry>(redis);
            this.Node = new RedisStorageProvider<Node>(redis);
            this.LogicalNode = new RedisStorageProvider<LogicalNode>(redis);
            this.DetectionUnitLogicalNode = new RedisStorageProvider<DetectionUnitLogicalNode>(redis);
            this.Path = new RedisStorageProvider<Path>(redis);
        }

        public IMemoryStorageTypedProvider<Asset> Asset { get; }

        public IMemoryStorageTypedProvider<Arc> Arc { get; }

        public IMemoryStorageTypedProvider<ArcGeometry> ArcGeometry { get; }

        public IMemoryStorageTypedProvider<Node> Node { get; }

        public IMemoryStorageTypedProvider<LogicalNode> LogicalNode { get; }

        public IMemoryStorageTypedProvider<DetectionUnitLogicalNode> DetectionUnitLogicalNode { get; }

        public IMemoryStorageTypedProvider<Path> Path { get; }

        public void Lock() => this.gate.Wait();

        public void Unlock() => this.gate.Release();
    }

    /// <summary>
    /// Assets are found by Uid or, failing that, by ExternalKey.
    /// </summary>
    internal class AssetStorageProvider : RedisStorageProvider<Asset>
    {
        public AssetStorageProvider(IConnectionMultiplexer redis) : base(redis) { }

        public override Asset Get(string key) => base.Get(key) ?? (key == null ? null : this.GetAll().FirstOrDefault(a => string.Equals(a.ExternalKey, key, System.StringComparison.OrdinalIgnoreCase)));
    }
}

namespace Braroro.Elvovia.TC.Libs.StatusMap.Command
{
    public class StatusMapLoadCommand
    {
        public StatusMapLoadCommand() { }

        public StatusMapLoadCommand(bool reload)
        {
            this.OnlySync = reload;
        }

        public bool OnlySync { get; set; }

        /// <summary>
        /// The types to load, separated by '|'; none means the configured ones.
        /// </summary>
        public string LoadData { get; set; }

        public override string ToString() => $"StatusMap {(this.OnlySync ? "syncronization" : "load")} ({this.LoadData ?? "configured types"})";
    }
}
