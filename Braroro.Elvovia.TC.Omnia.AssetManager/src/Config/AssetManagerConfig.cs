using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Config
{
    /// <summary>
    /// Asset manager configuration
    /// </summary>
    [ConfigSection("AssetManager")]
    public class AssetManagerConfig : IAssetManagerConfig
    {
        /// <inheritdoc />
        public string[] RequestAssetTopics { get; set; }

        /// <inheritdoc />
        public string[] ResponseAssetTopics { get; set; }

        /// <inheritdoc />
        public TimerOptions Timer { get; set; }

        /// <inheritdoc />
        public string[] LoadData { get; set; }

        /// <inheritdoc />
        public int MaxThreadIntialLoad { get; set; }

        /// <inheritdoc />
        public bool LoadAtStart { get; set; } = true;

        /// <inheritdoc />
        public bool EnableManager { get; set; } = true;

        /// <inheritdoc />
        public bool EnableSyncronization { get; set; } = true;
    }
}
