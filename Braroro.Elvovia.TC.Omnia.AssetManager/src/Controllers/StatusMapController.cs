using System;
using Microsoft.AspNetCore.Mvc;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Hosting.AspNetCore;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.StatusMap.Command;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Controllers
{
    /// <summary>
    /// Controller base for webapi
    /// </summary>
    internal class StatusMapController : HostedControllerBase
    {
        private readonly IStatusMap statusMap;
        private readonly IStatusMapLoader loader;

        /// <summary>
        /// Constructor for StatusMapController
        /// </summary>
        /// <param name="statusMap"></param>
        /// <param name="loader"></param>
        public StatusMapController(IStatusMap statusMap, IStatusMapLoader loader)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.loader = loader ?? throw new ArgumentNullException(nameof(loader));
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
        /// Get Asset StatusMap
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("api/[controller]/{guid}")]
        public ActionResult<Asset> Get(string guid)
        {
            // Uses ToLowerInvariant, while the asset controller uses culture-sensitive ToLower;
            // ids containing culture-specific letters may normalise differently between the two.
            return this.GetResult(() => statusMap.Asset.Get(guid.ToLowerInvariant()));
        }

        /// <summary>
        /// Set Asset Status Map
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/[controller]")]
        public IActionResult Set([FromBody] Asset value)
        {
            return this.GetResult(() =>
            {
                // The asset is written to the in-memory status map only.
                statusMap.Asset.Set(ConvertParameters(value));

                return true;
            });
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("api/[controller]/load")]
        public IActionResult Load()
        {
            return this.GetResult(() =>
            {
                // A false flag requests a plain load of the status map, as opposed to the
                // synchronise endpoint below.
                loader.Process(new StatusMapLoadCommand(false));

                return true;
            });
        }

        /// <summary>
        /// Syncronize
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("api/[controller]/syncronize")]
        public IActionResult Syncronize()
        {
            return this.GetResult(() =>
            {
                // Same loader as Load, but a true flag selects synchronisation with the archive.
                loader.Process(new StatusMapLoadCommand(true));

                return true;
            });
        }

        /// <summary>
        /// Converts every parameter value through ConvertJson in place; the Uid is lower-cased, as
        /// Get looks it up, and a null Parameters list throws.
        /// </summary>
        private Asset ConvertParameters(Asset value)
        {
            value.Uid = value.Uid?.ToLowerInvariant();
            value.Parameters.ForEach((e) => e.Value = ConvertJson(e.Value));

            return value;
        }
    }
}
