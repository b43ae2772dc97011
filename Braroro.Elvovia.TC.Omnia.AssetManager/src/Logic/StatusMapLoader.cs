/*
 * Reloads the in-memory status map from the data layer for seven entity kinds at once, while the
 * map is locked. Process picks which kinds to touch and clears the topology manager's cache. It
 * then runs one task per kind and waits for all of them before clearing the cache again and
 * unlocking. Each task either replaces a provider's contents wholesale (Load) or diffs them
 * against the origin and applies only the changes (Syncronize), depending on command.OnlySync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataLayer.Archive;
using Braroro.Elvovia.TC.Libs.DataLayer.AssetAssociation;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.StatusMap.Command;
using Braroro.Elvovia.TC.Omnia.AssetManager.Config;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Logic
{
	internal class StatusMapLoader : IStatusMapLoader
	{
		private readonly IStatusMap statusMap;
		private readonly IAssetAgent assetAgent;
		private readonly ITopologyManager topologyManager;
		private readonly IAssetAssociationAgent assetAssociationAgent;
		private readonly IAssetManagerConfig config;

		public StatusMapLoader(IStatusMap statusMap, IAssetAgent assetAgent, ITopologyManager topologyManager,
			IAssetAssociationAgent assetAssociationAgent, IAssetManagerConfig config)
		{
			this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
			this.assetAgent = assetAgent ?? throw new ArgumentNullException(nameof(assetAgent));
			this.assetAssociationAgent = assetAssociationAgent ?? throw new ArgumentNullException(nameof(assetAssociationAgent));
			this.topologyManager = topologyManager ?? throw new ArgumentNullException(nameof(topologyManager));
			this.config = config ?? throw new ArgumentNullException(nameof(config));
		}

		public void Process(StatusMapLoadCommand command)
		{
			// The map stays locked while the tasks below run; Unlock is reached only after WaitAll
			// returns.
			statusMap.Lock();

			Logger.Info($"Start {command}");
			// The Arc and ArcGeometry tasks both read the manager's cached arc/geometry pair, so
			// clearing here makes them share one fresh read rather than an older cached one.
			topologyManager.Clear();

			// A non-blank command value overrides the configured list; "Asset|Node", for example,
			// gives ["Asset","Node"], so only those two kinds are processed.
			var loadData = !string.IsNullOrWhiteSpace(command.LoadData)
				? command.LoadData.Split("|")
				: config.LoadData;

			// Load mode filters by loadData, while sync mode filters by config.LoadData whatever
			// the command holds. In sync mode each pair of lambdas gives the id used to match
			// entries and the group to split them by: assets are grouped by Type, and every other
			// kind falls into the single group true.
			Task.WaitAll(!command.OnlySync
			? new[]
			{
				Task.Run(() => Load(loadData, "Asset", statusMap.Asset, assetAgent.SelectAssets)),
				Task.Run(() => Load(loadData, "Arc", statusMap.Arc, topologyManager.SelectArcs)),
				Task.Run(() => Load(loadData, "ArcGeometry", statusMap.ArcGeometry, topologyManager.SelectArcGeometries)),
				Task.Run(() => Load(loadData, "Node", statusMap.Node, topologyManager.SelectNodes)),
				Task.Run(() => Load(loadData, "LogicalNode", statusMap.LogicalNode, topologyManager.SelectLogicalNodes)),
				Task.Run(() => Load(loadData, "DetectionUnitLogicalNode", statusMap.DetectionUnitLogicalNode, assetAssociationAgent.SelectDetectionUnitLogicalNode)),
				Task.Run(() => Load(loadData, "Path", statusMap.Path, topologyManager.SelectPaths))
			}
			: new[]
			{
				Task.Run(() => Syncronize("Asset", statusMap.Asset, assetAgent.SelectAssets, x => x.Uid, x => x.Type)),
				Task.Run(() => Syncronize("Arc", statusMap.Arc, topologyManager.SelectArcs, x => x.Uid, _ => true)),
				Task.Run(() => Syncronize("ArcGeometry", statusMap.ArcGeometry, topologyManager.SelectArcGeometries, x => x.Code.ToString(), _ => true)),
				Task.Run(() => Syncronize("Node", statusMap.Node, topologyManager.SelectNodes, x => x.Code.ToString(), _ =>true)),
				Task.Run(() => Syncronize("LogicalNode", statusMap.LogicalNode, topologyManager.SelectLogicalNodes, e => e.Uid.ToString(), _ =>true)),
				Task.Run(() => Syncronize("DetectionUnitLogicalNode", statusMap.DetectionUnitLogicalNode, assetAssociationAgent.SelectDetectionUnitLogicalNode, e => e.DetectionUnitUid.ToString(), _ => true)),
				Task.Run(() => Syncronize("Path", statusMap.Path, topologyManager.SelectPaths, e => e.Uid.ToString(), _ => true))
			});

			topologyManager.Clear();
			statusMap.Unlock();

			Logger.Info($"Finish {command}");
		}

		/// <summary>
		/// Full replace for one kind: reads the whole source, then empties the provider and stores
		/// the list. Exceptions are logged and swallowed, so one failing kind doesn't stop the
		/// others or make WaitAll throw.
		/// </summary>
		private void Load<TEntity>(string[] loadData, string name, IMemoryStorageTypedProvider<TEntity> provider, Func<IEnumerable<TEntity>> source)
		{
			if (!CheckLoad(loadData, name)) return;

			// TryEnter rather than lock: if a run already holds this provider, this one skips the
			// kind instead of waiting.
			if (!Monitor.TryEnter(provider))
			{
				Logger.Warn(name + ": Another syncronization in progress. Skip");
				return;
			}

			try
			{
				var cts = new CancellationTokenSource();
				var stopwatch = new Stopwatch();
				Logger.Info(() => name + ": Loading source..." + stopwatch.ToStringLog(), cts.Token);

				stopwatch.Start();
				Logger.Info(name + ": Load source...");
				var values = source().ToList();
				stopwatch.Stop();
				// Cancelling ends the progress message registered with cts.Token above, now that
				// the source has been read.
				cts.Cancel();
				Logger.Info(name + ": Loaded source " + stopwatch.ToStringLog());

				if (values == null)
				{
					Logger.Info(name + ": Empty source");
					return;
				}

				Logger.Info(name + ": Updating StatusMap...");
				provider.DeleteAll();
				// Invoke(out stopwatch) replaces the stopwatch with one that times only the Set
				// call.
				new Action(() => provider.Set(values)).Invoke(out stopwatch);
				Logger.Info($"{name}: Updated StatusMap {stopwatch.ToStringLog()}. Loaded {values.Count:G} values. StatusMap {provider.Count:G} values");
			}
			catch (Exception ex)
			{
				Logger.Warn(ex);
			}
			finally
			{
				Monitor.Exit(provider);
			}
		}

		/// <summary>
		/// Incremental update for one kind: here "source" is the current map contents and "origin"
		/// is the data layer. Each group is diffed on its own by id, with callbacks writing
		/// additions and changes through Set and removals through Delete.
		/// </summary>
		private void Syncronize<TEntity>(string name, IMemoryStorageTypedProvider<TEntity> provider, Func<IEnumerable<TEntity>> source, Func<TEntity,string> getId, Func<TEntity,object> getGroup)
		{
			if (!CheckLoad(config.LoadData, name)) return;

			if (!Monitor.TryEnter(provider))
			{
				Logger.Warn(name + ": Another syncronization in progress. Skip");
				return;
			}

			try
			{
				Logger.Info(name + ": Syncronize start");

				var sourceValues = provider.GetAll();
				// Groups of the map and of the origin are both visited, so an origin group with no
				// entries in the map has its entries added.
				var sourceGroup = sourceValues.GroupBy(e=>getGroup(e)).ToDictionary(e=>e.Key, e => e.ToList());
				Logger.Debug($"{name}: Source values {sourceValues.Count()}. Groups {sourceGroup.Count}");

				var originValues = source();
				var originGroup = originValues.GroupBy(e=>getGroup(e)).ToDictionary(e=>e.Key, e => e.ToList());
				Logger.Debug($"{name}: Origin values {originValues.Count()}. Groups {originGroup.Count}");

				var results = new ConcurrentBag<(int sourceCount, int originCount, int changedCount, int deletedCount)>();

				// Groups run in parallel, so the per-group counts are gathered in a ConcurrentBag.
				Parallel.ForEach(sourceGroup.Keys.Union(originGroup.Keys), (key) =>
				{
					var pieceSource = sourceGroup.GetOrDefault(key) ?? new List<TEntity>();
					var pieceOrigin = originGroup.GetOrDefault(key) ?? new List<TEntity>();

					var result = new Func<(int sourceCount, int originCount, int changedCount, int deletedCount)>(() =>
						pieceSource.Synchronize(pieceOrigin, getId, x => provider.Set(x), (x, y) => provider.Set(x), x => provider.Delete(x))).Invoke(out _);

					results.Add(result);
				});

				Logger.Info(name + ": Syncronize completed " + results.ToStringLog());
			}
			catch (Exception ex)
			{
				Logger.Warn(ex);
			}
			finally
			{
				Monitor.Exit(provider);
			}
		}

		private bool CheckLoad(string[] loadData, string key)
		{
			// A null or empty list means every kind is processed; otherwise the name must match an
			// entry exactly, case included.
			return loadData == null || !loadData.Any() || loadData.Contains(key);
		}
	}
}
