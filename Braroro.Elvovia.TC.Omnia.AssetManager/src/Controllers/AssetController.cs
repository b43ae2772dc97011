using System;
using Microsoft.AspNetCore.Mvc;
using Braroro.Elvovia.TC.Libs.DataLayer.Archive;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Hosting.AspNetCore;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Controllers
{
    /// <summary>
    /// Controller base for webapi
    /// </summary>
    internal class AssetController : HostedControllerBase
    {
        private readonly IAssetAgent assetAgent;
        private readonly ICoreService coreService;

        /// <summary>
        /// Constructor for AssetController
        /// </summary>
        /// <param name="assetAgent"></param>
        /// <param name="coreService"></param>
        public AssetController(IAssetAgent assetAgent, ICoreService coreService)
        {
            this.assetAgent = assetAgent ?? throw new ArgumentNullException(nameof(assetAgent));
            this.coreService = coreService ?? throw new ArgumentNullException(nameof(coreService));
        }

        /// <summary>
        /// Ping
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/[controller]/ping")]
        public ActionResult<string> Ping()
        {
            return this.OnPing();
        }

        /// <summary>
        /// Get Asset
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/[controller]/{guid}")]
        public ActionResult<Asset> Select(string guid)
        {
            // The guid is lower-cased before lookup, matching the lower-cased Uid written by
            // ManageAsset and Delete; a mixed-case id would otherwise miss.
            return this.GetResult(() => assetAgent.Select(guid.ToLower()));
        }

        /// <summary>
        /// Delete Asset
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("api/[controller]/{guid}")]
        public ActionResult<Asset> Delete(string guid)
        {
            // Delete builds an asset holding only the lower-cased Uid and routes it through the
            // core service like any other request type.
            return this.GetResult(() => coreService.ManageAsset(RequestType.Delete, new Asset() { Uid = guid.ToLower() }));
        }

        /// <summary>
        /// Manage Asset
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/[controller]")]
        public ActionResult<Asset> ManageAsset(RequestType type, [FromBody] Asset value)
        {
            return this.GetResult(() => coreService.ManageAsset(type, ConvertParameters(value)));
        }

        /// <summary>
        /// Normalises an incoming asset in place: the Uid is lower-cased and every parameter value
        /// is passed through ConvertJson. A null Uid stays null, so the asset is found by its
        /// ExternalKey; a null Parameters list throws here.
        /// </summary>
        private Asset ConvertParameters(Asset value)
        {
            value.Uid = value.Uid?.ToLower();

            value.Parameters.ForEach((e) => e.Value = ConvertJson(e.Value));

            return value;
        }
    }
}
