/*
 * Starts the AssetManager in the background, waits until it answers, then changes the archive so
 * that the change can reach the status map only through the timer's sync. xUnit builds one
 * instance and shares it with every test of a class that asks for it through IClassFixture. Tests
 * reach the running service through the Http client and the Get and Post helpers, and change its
 * data source through EditArchive. Test parallelization is turned off because all tests share one
 * fixed port and one Redis server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.AssetManager;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// The AssetManager started by its Program on a loopback port, with Redis and a temporary copy
    /// of the sample archive. Its timer syncs once, three seconds after the start, with a change
    /// made to the archive after the start.
    /// </summary>
    public sealed class AssetManagerService
    {
        public const string TimerAssetUid = "timer-asset";

        public AssetManagerService()
        {
            // The task is not awaited, so the constructor goes on while Main runs. The ping loop
            // below is what waits for the server to be ready. The period of -1 ms equals
            // Timeout.InfiniteTimeSpan.
            _ = Task.Run(() => Program.Main(new[]
            {
                "--Urls=" + Http.BaseAddress, "--Archive=" + Archive, "--Redis=127.0.0.1:6379",
                "--AssetManager:RequestAssetTopics:0=Asset.Request", "--AssetManager:ResponseAssetTopics:0=Asset.Response",
                "--AssetManager:Timer:DueTime=00:00:03", "--AssetManager:Timer:Period=-00:00:00.001"
            }));
            // Before the server listens, the request throws. Try turns that into false, so polling
            // goes on.
            WaitFor(() => Http.GetAsync("api/Asset/ping").Result.IsSuccessStatusCode);
            EditArchive("Asset", a => a.Add(JObject.FromObject(new { Id = 100, Uid = TimerAssetUid, Type = 2 })));
            // WaitFor gives up after about 15 seconds without throwing. If the sync never comes,
            // the failure shows later in TimerSyncsTheStatusMapWithTheArchive.
            WaitFor(() => Get("api/StatusMap/" + TimerAssetUid) != null);
        }

        /// <summary>
        /// Property initializers run before the constructor body, so Archive and Http are already
        /// set when Main gets its arguments.
        /// </summary>
        public string Archive { get; } = CopyArchive();

        public HttpClient Http { get; } = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5090/") };

        /// <summary>
        /// Each run works on a new temporary folder, so EditArchive never changes the sample files
        /// in the build output. Only the top-level files are copied.
        /// </summary>
        public static string CopyArchive()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Archive")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            return folder;
        }

        /// <summary>
        /// Tries at most 150 times with 100 ms between tries, about 15 seconds in all. On timeout
        /// it returns quietly instead of failing.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 150 && !Try(condition); i++)
            {
                Task.Delay(100).Wait();
            }
        }

        /// <summary>
        /// The file must hold a top-level JSON array, or JArray.Parse throws. The whole file is
        /// rewritten from the edited array.
        /// </summary>
        public void EditArchive(string name, Action<JArray> edit)
        {
            var file = Path.Combine(Archive, name + ".json");
            var records = JArray.Parse(File.ReadAllText(file));
            edit(records);
            File.WriteAllText(file, records.ToString());
        }

        /// <summary>
        /// A 404 gives null. Any other failure status throws from EnsureSuccessStatusCode. A
        /// success body is parsed as JSON.
        /// </summary>
        public JsonNode Get(string path)
        {
            var response = Http.GetAsync(path).Result;
            return response.StatusCode == HttpStatusCode.NotFound ? null : JsonNode.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The status is not checked here, so callers can assert on it.
        /// </summary>
        public HttpResponseMessage Post(string path, object body) => Http.PostAsJsonAsync(path, body).Result;

        /// <summary>
        /// Any exception from the condition counts as "not yet true".
        /// </summary>
        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
