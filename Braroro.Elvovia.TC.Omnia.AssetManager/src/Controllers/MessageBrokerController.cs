using System;
using Microsoft.AspNetCore.Mvc;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Hosting.AspNetCore;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.AssetManager.Config;

namespace Braroro.Elvovia.TC.Omnia.AssetManager.Controllers
{
    /// <summary>
    /// Controller base for webapi
    /// </summary>
    internal class MessageBrokerController : HostedControllerBase
    {
        private readonly IMessageBroker messageBroker;
        private readonly IAssetManagerConfig config;

        /// <summary>
        /// Constructor for MessageBrokerController
        /// </summary>
        /// <param name="messageBroker"></param>
        /// <param name="config"></param>
        public MessageBrokerController(IMessageBroker messageBroker, IAssetManagerConfig config)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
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
        /// Manage Asset
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/[controller]")]
        public IActionResult ManageAsset(RequestType type, [FromBody] Asset value)
        {
            // The request is only queued on the configured request topics, not applied directly;
            // each request gets a fresh Guid as its own Uid, so two identical posts become two
            // distinct requests.
            return this.GetResult(() => messageBroker.Send(config.RequestAssetTopics, new Request(ConvertParameters(value)) { Uid = Guid.NewGuid().ToString(), Type = type }));
        }

        /// <summary>
        /// As in the asset controller, the Uid is lower-cased, matching the Uids it is looked up by.
        /// </summary>
        private Asset ConvertParameters(Asset value)
        {
            value.Uid = value.Uid?.ToLower();

            // Parameter values are converted through ConvertJson before queuing; a null Parameters
            // list throws.
            value.Parameters.ForEach((e) => e.Value = ConvertJson(e.Value));

            return value;
        }
    }
}
