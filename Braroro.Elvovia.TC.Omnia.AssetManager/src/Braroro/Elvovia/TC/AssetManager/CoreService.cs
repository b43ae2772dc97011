/*
 * Hosted service that applies asset create, update and delete requests through the asset agent and
 * mirrors each result into the status map, whether the request comes from a broker message or a
 * direct ICoreService call. ExecuteAsync, as configured, issues an initial status map load,
 * subscribes to the request topics and starts a timer whose ticks reload the map. MessageReceived
 * unpacks a Request into one or more assets and sends each through ProcessRequest. ProcessRequest
 * cascades parent deletes, calls the private ManageAsset and publishes a Response. ManageAsset
 * looks up the stored asset, validates, fills in a missing type, calls the agent and updates the
 * status map.
 */
#pragma warning disable IDE0011 // Add braces

namespace Braroro.Elvovia.TC.AssetManager
{
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.Abstractions.Util;
    using Braroro.Elvovia.TC.Libs.DataLayer.Archive;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.Libs.StatusMap;
    using Braroro.Elvovia.TC.Libs.StatusMap.Command;
    using Braroro.Elvovia.TC.Omnia.AssetManager;
    using Braroro.Elvovia.TC.Omnia.AssetManager.Config;
    using Braroro.Elvovia.TC.Omnia.AssetManager.Logic;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

#pragma warning disable CS0618 // Type or member is obsolete

    internal class CoreService : HostedServiceBase, ICoreService
    {
        private readonly IAssetAgent assetAgent;
        private readonly IStatusMap statusMap;
        private readonly IMessageBroker messageBroker;
        private readonly IStatusMapLoader statusMapLoader;
        private readonly IAssetManagerConfig config;

        /// <summary>
        /// Maps a parent asset type to the child types deleted before it; only LightSignalGroup is
        /// listed, with VisualSignalCore children.
        /// </summary>
        private readonly Dictionary<AssetType, AssetType[]> childrenAssetToRemove = new Dictionary<AssetType, AssetType[]>()
        {
            { AssetType.LightSignalGroup, new[]{ AssetType.VisualSignalCore } }
        };

        public CoreService(IAssetAgent assetAgent, IStatusMap statusMap, IMessageBroker messageBroker, IStatusMapLoader statusMapLoader, IAssetManagerConfig config)
        {
            this.assetAgent = assetAgent ?? throw new ArgumentNullException(nameof(assetAgent));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.statusMapLoader = statusMapLoader ?? throw new ArgumentNullException(nameof(statusMapLoader));
        }

        /// <summary>
        /// Routes direct calls through the same ProcessRequest path as broker messages, so
        /// cascading, logging and response rules also apply; the Request built here gets no Uid
        /// assigned.
        /// </summary>
        Asset ICoreService.ManageAsset(RequestType type, Asset requestAsset)
        {
            return this.ProcessRequest(new Request() { Type = type, Content = requestAsset }, requestAsset);
        }

        /// <summary>
        /// Nothing here blocks: after setup, work happens in the message handler and timer
        /// callbacks, so the task completes at once.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (this.config.LoadAtStart) this.statusMapLoader.Process(new StatusMapLoadCommand());
            else Logger.Info("StatusMap load disabled");

            if (this.config.EnableManager)
            {
                // The handler is attached before Subscribe, so it is in place when subscription
                // begins.
                this.messageBroker.MessageReceived += this.MessageReceived;
                this.messageBroker.Subscribe(this.config.RequestAssetTopics);
            }
            else Logger.Info("Asset Manager subscrition disabled");

            if (this.config.EnableSyncronization) this.StartTimer(this.config.Timer);
            else Logger.Info("StatusMap syncronization disabled");

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            // Unlike the start-up load, each tick passes reload: true.
            this.statusMapLoader.Process(new StatusMapLoadCommand(reload: true));
        }

        /// <summary>
        /// Any message that is not a Request, and any Request whose content is neither an Asset nor
        /// a non-empty AssetCollection, is only logged and dropped.
        /// </summary>
        private void MessageReceived(object sender, MessageEventArgs e)
        {
            if (!(e.Message is Request request))
            {
                Logger.Warn($"Invalid message. {typeof(Request).FullName} is required");
                return;
            }

            IEnumerable<Asset> assets;
            if (request.Content is Asset asset)
            {
                assets = new[] { asset };
            }
            else if (request.Content is AssetCollection assetCollection && assetCollection.Any())
            {
                assets = assetCollection;
            }
            else
            {
                Logger.Warn($"Invalid message. {typeof(AssetCollection).FullName} or {typeof(Asset).FullName} is required");
                return;
            }

            Logger.Debug($"Received Request: {request}");

            // Each asset is processed on its own and can send its own response with the request's
            // Uid; ProcessRequest catches its exceptions, so one failing asset does not stop the
            // rest.
            foreach (Asset item in assets)
            {
                this.ProcessRequest(request, item);
            }
        }

        private Asset ProcessRequest(Request request, Asset asset)
        {
            // Default means "nothing to report": a ValidationException leaves it unchanged, so
            // invalid requests are only logged and get no response.
            Response response = new Response() { Uid = request.Uid, Status = ResponseStatusType.Default };
            try
            {
                Logger.Trace($"Request: {request} | Asset: {asset.ToStringLog()}");

                // Parent deletes cascade first: each associated child listed for the parent's type
                // is deleted before the parent itself. A child that fails is logged and skipped,
                // so it never blocks the parent delete. A delete without a type takes the stored asset's.
                if (request.Type == RequestType.Delete && this.childrenAssetToRemove.TryGetValue(asset.Type != AssetType.NotDefined ? asset.Type : this.statusMap.Asset.Get(asset.Uid)?.Type ?? asset.Type, out var childrenAssetsType)) 
                {
                    foreach (var childAsset in this.statusMap.Asset.GetAssociatedAssets(asset, childrenAssetsType)) 
                    {
                        try
                        {
                            // Children go straight to the private ManageAsset, not ProcessRequest,
                            // so they send no response and never cascade further.
                            this.ManageAsset(RequestType.Delete, childAsset);
                            Logger.Info("Removed associated " + childAsset.ToLog());
                        }
                        catch (Exception ex) 
                        {
                            Logger.Warn("Error removing associated " + childAsset.ToLog() + ". " + ex.Message);
                        }
                    }
                }

                response.Content = this.ManageAsset(request.Type, asset);
                response.Status = ResponseStatusType.Success;
                response.Message = "OK";
                Logger.Info($"Processed {request.Type} request. {asset.ToLog()}");
            }
            catch (ValidationException ex)
            {
                Logger.Warn($"Invalid {request.Type} request: {ex.Message}. {asset.ToLog()}");
            }
            catch (Exception ex)
            {
                Logger.Error("Error processing request: " + request.ToStringLog() + " | Asset: " + asset.ToStringLog(), ex);
                response.Status = ResponseStatusType.Error;
                response.Message = ex.Message;
            }

            // A response goes out only for success or an unexpected error, and only when the
            // request carries a Uid.
            if (response.Uid != null && response.Status != ResponseStatusType.Default)
            {
                // TrySend reports failure through its result and out exception, which is logged as
                // a warning.
                if (this.messageBroker.TrySend(this.config.ResponseAssetTopics, response, out var ex)) Logger.Debug($"Response was sent {response} to output queues");
                else Logger.Warn($"Error on send response {response} to output queue. {ex.Message}", ex);
            }

            // Holds the agent's result on success; on failure Content is never assigned by this
            // method.
            return response.Content as Asset;
        }

        /// <summary>
        /// Throws on any failure; ProcessRequest turns ValidationException into a logged warning
        /// and other exceptions into an Error response.
        /// </summary>
        private Asset ManageAsset(RequestType type, Asset requestAsset) 
        {
            // Uid wins when present; an empty or null Uid falls back to the external key.
            Asset asset = string.IsNullOrEmpty(requestAsset.Uid)
                ? this.statusMap.Asset.Get(requestAsset.ExternalKey)
                : this.statusMap.Asset.Get(requestAsset.Uid);

            // First checks the request's own shape, then existence: Create must not find a stored
            // asset, Update and Delete must find one. The message comes from whichever check
            // failed.
            if (!requestAsset.IsValid(type, out var validationMessage) || !type.IsValid(asset != null, out validationMessage))
            {
                throw new ValidationException(validationMessage);
            }

            // Lets a request without a type inherit the stored asset's type before it reaches the
            // agent and status map.
            if (requestAsset.Type == AssetType.NotDefined && asset != null)
            {
                requestAsset.Type = asset.Type;
            }

            Asset result = type switch
            {
                RequestType.Create => this.assetAgent.Insert(requestAsset),
                RequestType.Delete => this.assetAgent.Remove(requestAsset),
                RequestType.Update => this.assetAgent.Update(requestAsset),
                _ => null
            };

            // A null agent result, including the default branch for an unknown request type, is
            // treated as failure.
            if (result == null)
            {
                throw new ArgumentException("Asset aggent can't process request.");
            }

            // Deletes remove the request asset from the status map; other types store the agent's
            // returned asset.
            if (type is RequestType.Delete)
            {
                this.statusMap.Asset.Delete(requestAsset);
            }
            else
            {
                this.statusMap.Asset.Set(result);
            }

            return result;
        }

        /// <summary>
        /// Detaches the message handler and disposes the broker after the base class has disposed
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this.messageBroker != null)
            {
                this.messageBroker.MessageReceived -= this.MessageReceived;
                this.messageBroker.Dispose();
            }
        }
    }
}
