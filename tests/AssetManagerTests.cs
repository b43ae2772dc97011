/*
 * Tests drive the running AssetManager in four ways: through its HTTP endpoints, through a message
 * broker on the Asset.Request and Asset.Response topics, through IStatusMap and IStatusMapLoader
 * resolved from DependencyFactory.Instance, and through direct checks of the asset rules. All
 * tests share one service, one Redis and one archive copy. Tests that edit the archive, reload the
 * map or delete assets therefore change the data that later tests see.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.StatusMap.Command;
using Braroro.Elvovia.TC.Omnia.AssetManager;
using Braroro.Elvovia.TC.Omnia.AssetManager.Logic;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class AssetManagerTests : IClassFixture<AssetManagerService>
    {
        /// <summary>
        /// Uid of an asset in the sample archive that the delete test removes together with its
        /// associated assets.
        /// </summary>
        private const string LightSignalGroupUid = "6f1c2a0e-4b7d-4c1e-9a55-0d3f1b2c4a10";

        private readonly AssetManagerService service;

        public AssetManagerTests(AssetManagerService service)
        {
            this.service = service;
        }

        /// <summary>
        /// Resolved again on each use. It reads the storage that the running program writes.
        /// </summary>
        private static IStatusMap StatusMap => DependencyFactory.Instance.Resolve<IStatusMap>();

        [Fact]
        public void StartLoadsEveryTypeOfTheArchive()
        {
            Assert.NotNull(StatusMap.Asset.Get("e1f2a3b4-c5d6-4e7f-8091-a2b3c4d5e643"));
            Assert.NotNull(StatusMap.Arc.Get("arc-1"));
            Assert.NotNull(StatusMap.ArcGeometry.Get("101"));
            Assert.NotNull(StatusMap.Node.Get("1"));
            Assert.NotNull(StatusMap.LogicalNode.Get("logical-node-1"));
            Assert.NotNull(StatusMap.DetectionUnitLogicalNode.Get("detection-unit-1"));
            Assert.NotNull(StatusMap.Path.Get("path-1"));
        }

        [Fact]
        public void TimerSyncsTheStatusMapWithTheArchive()
        {
            // The fixture's WaitFor never fails by itself, so this is where a missed timer sync
            // shows.
            Assert.NotNull(this.service.Get("api/StatusMap/" + AssetManagerService.TimerAssetUid));
        }

        [Fact]
        public void PingsAnswer()
        {
            foreach (var controller in new[] { "Asset", "StatusMap", "MessageBroker" })
            {
                // Only the start of the reply is checked.
                Assert.StartsWith("pong", this.service.Http.GetStringAsync($"api/{controller}/ping").Result);
            }
        }

        [Fact]
        public void RequestMessagesCreateUpdateAndDeleteWithAResponseEach()
        {
            // Responses are counted right after the posts return, so the test relies on each
            // response having arrived by then.
            var responses = this.ListenForResponses(out var broker);

            this.PostRequest(RequestType.Create, new { ExternalKey = "MSG-1", Type = "VisualSignalCore", Parameters = new[] { new { Key = "Aspect", Value = 1 } } });
            // The request gave no Uid. The Uid the service assigned is read back by looking up the
            // external key "MSG-1" in lower case.
            var uid = (string)this.service.Get("api/StatusMap/msg-1")["uid"];
            // The update sends an upper-case Uid and only the Aspect parameter, changing it from 1
            // to 2. The next two asserts expect a case-insensitive match and expect the unsent
            // Type to be kept.
            this.PostRequest(RequestType.Update, new { Uid = uid.ToUpper(), Parameters = new[] { new { Key = "Aspect", Value = 2 } } });
            Assert.Equal(2, (int)this.service.Get("api/Asset/" + uid)["parameters"][0]["value"]);
            Assert.Equal("VisualSignalCore", (string)this.service.Get("api/StatusMap/" + uid)["type"]);
            this.PostRequest(RequestType.Delete, new { Uid = uid });

            Assert.Null(this.service.Get("api/StatusMap/" + uid));
            Assert.Null(this.service.Get("api/Asset/" + uid));
            Assert.Equal(3, responses.Count);
            Assert.All(responses, r => Assert.Equal(ResponseStatusType.Success, r.Status));
            // Three requests must give three responses, each with its own Uid.
            Assert.Equal(3, new HashSet<string>(responses.ConvertAll(r => r.Uid)).Count);
            // Unsubscribes, so responses from later tests are not added to this list.
            broker.Dispose();
        }

        [Fact]
        public void RequestsThatBreakARuleChangeNothingAndGetNoResponse()
        {
            var responses = this.ListenForResponses(out var broker);
            var archive = File.ReadAllText(Path.Combine(this.service.Archive, "Asset.json"));

            // The four rule breaks are: update of a missing Uid, delete of a missing Uid, create
            // of an existing Uid, and create with a blank parameter key. PostRequest still expects
            // HTTP 200 for each.
            this.PostRequest(RequestType.Update, new { Uid = "missing" });
            this.PostRequest(RequestType.Delete, new { Uid = "missing" });
            this.PostRequest(RequestType.Create, new { Uid = "e1f2a3b4-c5d6-4e7f-8091-a2b3c4d5e643" });
            this.PostRequest(RequestType.Create, new { ExternalKey = "NO-KEY", Parameters = new[] { new { Key = " ", Value = 1 } } });

            Assert.Empty(responses);
            // A refused request must not rewrite Asset.json. The text is compared as a whole.
            Assert.Equal(archive, File.ReadAllText(Path.Combine(this.service.Archive, "Asset.json")));
            broker.Dispose();
        }

        [Fact]
        public void CollectionRequestHandlesEachAssetOnItsOwn()
        {
            var responses = this.ListenForResponses(out var broker);
            // The first Uid already exists, so creating it breaks a rule. The second is new.
            var assets = new AssetCollection { new Asset { Uid = "e1f2a3b4-c5d6-4e7f-8091-a2b3c4d5e643" }, new Asset { Uid = "collection-1" } };

            // Sent straight on the broker rather than over HTTP. This broker listens only on
            // Asset.Response, so it does not receive its own request.
            broker.Send(new[] { "Asset.Request" }, new Request(assets) { Uid = "request-1", Type = RequestType.Create });

            Assert.NotNull(this.service.Get("api/Asset/collection-1"));
            // The new asset is stored and exactly one response comes back, carrying the request's
            // Uid. The existing asset did not stop the other one.
            Assert.Equal("request-1", Assert.Single(responses).Uid);
            broker.Dispose();
        }

        [Fact]
        public void DeletingALightSignalGroupDeletesItsVisualSignalCoresFirst()
        {
            // The delete uses an upper-case Uid. The group, vsc-001 and the asset c3e5… must go,
            // while vsc-003, which is not tied to the group, stays.
            Assert.Equal(HttpStatusCode.OK, this.service.Http.DeleteAsync("api/Asset/" + LightSignalGroupUid.ToUpper()).Result.StatusCode);

            Assert.Null(this.service.Get("api/Asset/" + LightSignalGroupUid));
            Assert.Null(this.service.Get("api/StatusMap/vsc-001"));
            Assert.Null(this.service.Get("api/Asset/c3e5f7a9-1b2d-4e6f-8a0c-2e4f6a8c0e32"));
            Assert.NotNull(this.service.Get("api/StatusMap/vsc-003"));
        }

        [Fact]
        public void AssetApiPostsGetsAndDeletes()
        {
            var parameters = new object[] { new { Key = "Name", Value = "x" }, new { Key = "Length", Value = 1.5 }, new { Key = "Enabled", Value = true } };
            // Parameter values of three JSON kinds are sent: string, number and boolean. Each is
            // expected back with its own kind.
            var created = this.service.Post("api/Asset?type=Create", new { Uid = "API-1", Type = "VisualSignalCore", Parameters = parameters });

            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            var stored = this.service.Get("api/Asset/API-1");
            // "API-1" is expected back as "api-1", so the Uid is stored in lower case.
            Assert.Equal("api-1", (string)stored["uid"]);
            Assert.Equal("x", (string)stored["parameters"][0]["value"]);
            Assert.Equal(1.5, (double)stored["parameters"][1]["value"]);
            Assert.True((bool)stored["parameters"][2]["value"]);
            Assert.Equal(HttpStatusCode.OK, this.service.Http.DeleteAsync("api/Asset/api-1").Result.StatusCode);
            Assert.Null(this.service.Get("api/Asset/api-1"));
            // Deleting the same asset a second time gives 404.
            Assert.Equal(HttpStatusCode.NotFound, this.service.Http.DeleteAsync("api/Asset/api-1").Result.StatusCode);

            // A create that gives only an ExternalKey is also accepted, and the map finds the
            // asset by that key in lower case.
            Assert.Equal(HttpStatusCode.OK, this.service.Post("api/Asset?type=Create", new { ExternalKey = "API-2", Type = "VisualSignalCore" }).StatusCode);
            Assert.NotNull(this.service.Get("api/StatusMap/api-2"));
        }

        [Fact]
        public void StatusMapApiSetsLoadsAndSyncronizes()
        {
            this.service.EditArchive("Asset", assets =>
            {
                // Removes every archive asset whose Type is missing or 0, then adds two assets of
                // type 2.
                assets.Children().Where(a => (int?)a["Type"] is null or 0).ToList().ForEach(a => a.Remove());
                assets.Merge(JArray.FromObject(new[] { new { Id = 200, Uid = "sync-changed", Type = 2 }, new { Id = 201, Uid = "sync-removed", Type = 2 } }));
            });
            // "ONLY-IN-MAP" is written to the map only, not to the archive. The load must drop it
            // (662) and bring in the archive's assets (663).
            Assert.Equal(HttpStatusCode.OK, this.service.Post("api/StatusMap", new { Uid = "ONLY-IN-MAP" }).StatusCode);
            Assert.NotNull(this.service.Get("api/StatusMap/only-in-map"));
            Assert.Equal(HttpStatusCode.OK, this.service.Post("api/StatusMap/load", null).StatusCode);
            Assert.Null(this.service.Get("api/StatusMap/only-in-map"));
            Assert.NotNull(this.service.Get("api/StatusMap/sync-removed"));

            this.service.EditArchive("Asset", assets =>
            {
                // After the load, the archive gets one removal, one ExternalKey change, one added
                // type 2 asset and one added type 0 asset. The sync must bring all four changes
                // into the map.
                assets.Children().First(a => (string)a["Uid"] == "sync-removed").Remove();
                assets.Children().First(a => (string)a["Uid"] == "sync-changed")["ExternalKey"] = "CHANGED";
                assets.Merge(JArray.FromObject(new[] { new { Id = 202, Uid = "sync-added", Type = 2 }, new { Id = 203, Uid = "sync-new-type", Type = 0 } }));
            });
            Assert.Equal(HttpStatusCode.OK, this.service.Post("api/StatusMap/syncronize", null).StatusCode);

            Assert.Null(this.service.Get("api/StatusMap/sync-removed"));
            Assert.Equal("CHANGED", (string)this.service.Get("api/StatusMap/sync-changed")["externalKey"]);
            Assert.NotNull(this.service.Get("api/StatusMap/sync-added"));
            Assert.NotNull(this.service.Get("api/StatusMap/sync-new-type"));
        }

        [Fact]
        public void LoadDataLimitsTheLoadedTypes()
        {
            // Both new records are in the archive, but only Node and Path are listed below. Node
            // 99 must be loaded and arc-99 must not.
            this.service.EditArchive("Node", nodes => nodes.Add(JObject.FromObject(new { Code = 99 })));
            this.service.EditArchive("Arc", arcs => arcs.Add(JObject.FromObject(new { Uid = "arc-99" })));

            DependencyFactory.Instance.Resolve<IStatusMapLoader>().Process(new StatusMapLoadCommand { LoadData = "Node|Path" });

            Assert.NotNull(StatusMap.Node.Get("99"));
            Assert.Null(StatusMap.Arc.Get("arc-99"));
        }

        [Fact]
        public void AssetRulesCheckShapeThenExistence()
        {
            // A null asset is invalid. With parameters [key "a", null, no key], the message names
            // index 1 and index 2. That shows every bad parameter is reported, not only the first.
            Assert.False(((Asset)null).IsValid(RequestType.Create, out _));
            Assert.False(new Asset { Parameters = new List<AssetParameter> { new AssetParameter { Key = "a" }, null, new AssetParameter() } }.IsValid(RequestType.Create, out var message));
            Assert.Contains("Parameter [1] can't be null", message);
            Assert.Contains("Parameter [2] key can't be null", message);
            // Delete needs some identity: an empty asset fails, while Id 7 alone passes.
            Assert.False(new Asset().IsValid(RequestType.Delete, out _));
            Assert.True(new Asset { Id = 7 }.IsValid(RequestType.Delete, out _));
            // For Update, a parameter without a key fails, but a null parameter list passes.
            Assert.False(new Asset { Uid = "u", Parameters = new List<AssetParameter> { new AssetParameter() } }.IsValid(RequestType.Update, out _));
            Assert.True(new Asset { Uid = "u", Parameters = null }.IsValid(RequestType.Update, out _));

            // The flag acts as "the asset already exists". Create passes only when it is false,
            // and Update and Delete only when it is true.
            Assert.False(RequestType.Create.IsValid(true, out _));
            Assert.True(RequestType.Create.IsValid(false, out _));
            Assert.False(RequestType.Update.IsValid(false, out _));
            Assert.False(RequestType.Delete.IsValid(false, out _));
            Assert.True(RequestType.Delete.IsValid(true, out _));
        }

        /// <summary>
        /// The handler is attached before Subscribe, so no response can come in unhandled. The
        /// returned list fills as messages arrive. A message that is not a Response makes the cast
        /// throw.
        /// </summary>
        private List<Response> ListenForResponses(out IMessageBroker broker)
        {
            var responses = new List<Response>();
            broker = DependencyFactory.Instance.Resolve<IMessageBroker>();
            broker.MessageReceived += (s, e) => responses.Add((Response)e.Message);
            broker.Subscribe(new[] { "Asset.Response" });
            return responses;
        }

        /// <summary>
        /// The asset goes as the body, and the request type goes in the query string.
        /// </summary>
        private void PostRequest(RequestType type, object asset)
        {
            Assert.Equal(HttpStatusCode.OK, this.service.Post("api/MessageBroker?type=" + type, asset).StatusCode);
        }
    }
}
