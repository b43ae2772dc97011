// Stand-in for the maker's data layer over the archive database: one JSON file per record type
// in the folder that the "Archive" setting names.
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataLayer.Archive;
using Braroro.Elvovia.TC.Libs.DataLayer.AssetAssociation;
using Braroro.Elvovia.TC.Libs.DataLayer.Lock;
using Braroro.Elvovia.TC.Libs.DataLayer.Topology;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.TC.Libs.DataLayer.Archive
{
    public interface IAssetAgent
    {
        Asset Insert(Asset asset);

        Asset Update(Asset asset);

        Asset Remove(Asset asset);

        Asset Select(string uid);

        List<Asset> SelectAssets();
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.AssetAssociation
{
    public interface IAssetAssociationAgent
    {
        List<DetectionUnitLogicalNode> SelectDetectionUnitLogicalNode();
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.Topology
{
    public interface ITopologyAgent
    {
        (List<Arc>, List<ArcGeometry>) SelectArcs();

        List<Node> SelectNodes();

        List<LogicalNode> SelectLogicalNodes();

        List<Path> SelectPaths();

        List<PathWithArcs> SelectPathWithArcs();
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer.Lock
{
    public interface ILockAgent
    {
        /// <summary>
        /// Releases each lock not renewed within the last checkPeriod seconds; true when any was.
        /// </summary>
        bool UpdateLock(int checkPeriod);
    }
}

namespace Braroro.Elvovia.TC.Libs.DataLayer
{
    internal class JsonArchive : IAssetAgent, IAssetAssociationAgent, ITopologyAgent, ILockAgent
    {
        private readonly string folder;

        public JsonArchive(string folder)
        {
            this.folder = folder;
        }

        public Asset Insert(Asset asset) => this.Change<Asset, Asset>(nameof(Asset), assets =>
        {
            if (asset.Uid != null && assets.Any(a => a.Uid == asset.Uid)) return null;
            asset.Id = assets.Select(a => a.Id).DefaultIfEmpty().Max() + 1;
            asset.Uid ??= Guid.NewGuid().ToString();
            assets.Add(asset);
            return asset;
        });

        public Asset Update(Asset asset) => this.Change<Asset, Asset>(nameof(Asset), assets =>
        {
            var stored = Find(assets, asset);
            if (stored == null) return null;
            asset.Id = stored.Id;
            asset.Uid = stored.Uid;
            assets[assets.IndexOf(stored)] = asset;
            return asset;
        });

        public Asset Remove(Asset asset) => this.Change<Asset, Asset>(nameof(Asset), assets =>
        {
            var stored = Find(assets, asset);
            if (stored != null) assets.Remove(stored);
            return stored;
        });

        public Asset Select(string uid) => this.Read<Asset>().FirstOrDefault(a => a.Uid == uid);

        public List<Asset> SelectAssets() => this.Read<Asset>();

        public List<DetectionUnitLogicalNode> SelectDetectionUnitLogicalNode() => this.Read<DetectionUnitLogicalNode>();

        public (List<Arc>, List<ArcGeometry>) SelectArcs() => (this.Read<Arc>(), this.Read<ArcGeometry>());

        public List<Node> SelectNodes() => this.Read<Node>();

        public List<LogicalNode> SelectLogicalNodes() => this.Read<LogicalNode>();

        public List<Path> SelectPaths() => this.Read<Path>();

        public List<PathWithArcs> SelectPathWithArcs() => this.Read<PathWithArcs>();

        /// <summary>
        /// A lock is a record with a "Renewed" time; releasing it removes the record.
        /// </summary>
        public bool UpdateLock(int checkPeriod) => this.Change<JObject, bool>("Lock", locks =>
            locks.RemoveAll(l => (DateTime)l["Renewed"] < DateTime.UtcNow.AddSeconds(-checkPeriod)) > 0);

        /// <summary>
        /// By Uid where the asset has one, else by Id, else by ExternalKey.
        /// </summary>
        private static Asset Find(List<Asset> assets, Asset asset) => assets.FirstOrDefault(a =>
            !string.IsNullOrEmpty(asset.Uid) ? a.Uid == asset.Uid : asset.Id != 0 ? a.Id == asset.Id : a.ExternalKey == asset.ExternalKey);

        private string FileOf(string name) => System.IO.Path.Combine(this.folder, name + ".json");

        private List<T> Read<T>(string name = null)
        {
            lock (this)
            {
                var file = this.FileOf(name ?? typeof(T).Name);
                return System.IO.File.Exists(file) ? JsonConvert.DeserializeObject<List<T>>(System.IO.File.ReadAllText(file)) : new List<T>();
            }
        }

        /// <summary>
        /// Reads the records, applies the change and writes them back, one change at a time.
        /// </summary>
        private TResult Change<T, TResult>(string name, Func<List<T>, TResult> change)
        {
            lock (this)
            {
                var records = this.Read<T>(name);
                var result = change(records);
                System.IO.File.WriteAllText(this.FileOf(name), JsonConvert.SerializeObject(records, Formatting.Indented));
                return result;
            }
        }
    }
}
