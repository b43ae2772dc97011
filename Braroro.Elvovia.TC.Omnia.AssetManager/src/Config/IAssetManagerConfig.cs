using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Config
{
    /// <summary>
    /// Interface to the asset manager configuration.
    /// </summary>
    public interface IAssetManagerConfig
    {
        /// <summary>
        /// Load in memory at start
        /// </summary>
        bool LoadAtStart { get; }

        /// <summary>
        /// Enable manager of service
        /// </summary>
        bool EnableManager { get; }

        /// <summary>
        /// Enable syncronization of service
        /// </summary>
        bool EnableSyncronization { get; }

        /// <summary>
        /// Topic of asset to manager, request
        /// </summary>
        string[] RequestAssetTopics { get; }

        /// <summary>
        /// Topic of asset to manager, response
        /// </summary>
        string[] ResponseAssetTopics { get; }

        /// <summary>
        /// Timer to run in intervals
        /// </summary>
        TimerOptions Timer { get; }

        /// <summary>
        /// Load data
        /// </summary>
        string[] LoadData { get; set; }

        /// <summary>
        /// Maximum number of threads for the initial load
        /// </summary>
        int MaxThreadIntialLoad { get; }
    }
}
