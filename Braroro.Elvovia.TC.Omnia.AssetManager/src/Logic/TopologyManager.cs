/*
 * Serves topology lists and keeps one cached arc/geometry pair from topologyAgent.SelectArcs, so
 * SelectArcs and SelectArcGeometries share a single read. Nodes, logical nodes and paths pass
 * straight through to the agent. Clear drops the pair, and the next read reloads it.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataLayer.Topology;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Logic
{
	public class TopologyManager : ITopologyManager
	{
		private readonly ITopologyAgent topologyAgent;
		private (List<Arc>, List<ArcGeometry>) network;

		private readonly object lockObj = new object();
		private (List<Arc>, List<ArcGeometry>) Network
		{
			get
			{
				lock (lockObj)
				{
					var (arcs, geom) = network;
					// The pair counts as loaded once either list is non-null; if the agent returns
					// two nulls, every read calls it again.
					if (arcs != null || geom != null) return network;

					network = topologyAgent.SelectArcs();
					return network;
				}
			}
		}

		public TopologyManager(ITopologyAgent topologyAgent)
		{
			this.topologyAgent = topologyAgent ?? throw new ArgumentNullException(nameof(topologyAgent));
		}

		public void Clear()
		{
			// Under lockObj, so a getter already inside the lock stores its value before the reset.
			lock (lockObj)
			{
				network = default;
			}
		}

		public List<Arc> SelectArcs() => Network.Item1;
		public List<ArcGeometry> SelectArcGeometries() => Network.Item2;
		public List<Node> SelectNodes() => topologyAgent.SelectNodes();
		public List<LogicalNode> SelectLogicalNodes() => topologyAgent.SelectLogicalNodes();
		public List<Path> SelectPaths() => topologyAgent.SelectPaths();
		public List<PathWithArcs> SelectPathWithArcs() => topologyAgent.SelectPathWithArcs();
	}
}
