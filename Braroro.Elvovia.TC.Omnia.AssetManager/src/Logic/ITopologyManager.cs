using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Logic
{
    /// <summary>
    /// Interface for topology manager.
    /// </summary>
    public interface ITopologyManager
    {
        /// <summary>
        /// Clear cache
        /// </summary>
        void Clear();

        /// <summary>
        /// Get topology from cache
        /// </summary>
        /// <returns></returns>
        List<Arc> SelectArcs();

        /// <summary>
        /// Get topology from cache
        /// </summary>
        /// <returns></returns>
        List<ArcGeometry> SelectArcGeometries();

        /// <summary>
        /// Get topology from cache
        /// </summary>
        /// <returns></returns>
        List<Node> SelectNodes();

        /// <summary>
        /// Get topology from cache
        /// </summary>
        /// <returns></returns>
        List<LogicalNode> SelectLogicalNodes();

        /// <summary>
        /// Get topology from cache
        /// </summary>
        /// <returns></returns>
        List<Path> SelectPaths();

        /// <summary>
        /// Get topology from cache
        /// </summary>
        /// <returns></returns>
        List<PathWithArcs> SelectPathWithArcs();
    }
}
