using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Omnia.AssetManager
{
    /// <summary>
    /// Interface for core service of asset manager.
    /// </summary>
    internal interface ICoreService
    {
        /// <summary>
        /// Manage all agent of assets
        /// </summary>
        /// <param name="type"></param>
        /// <param name="requestAsset"></param>
        /// <returns></returns>
        Asset ManageAsset(RequestType type, Asset requestAsset);
    }
}
