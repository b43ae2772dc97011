/*
 * Starts the lock manager service on a copied archive and checks that its timer keeps running
 * after ticks fail. Lock.json first holds text that is not a lock table. Once a valid table
 * replaces it, the stale entry must be dropped and the fresh one kept.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.LockManager;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Newtonsoft.Json;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class LockManagerTests
    {
        [Fact]
        public void TicksReleaseStaleLocksAndGoOnAfterAFailedTick()
        {
            var archive = AssetManagerService.CopyArchive();
            var locks = Path.Combine(archive, "Lock.json");
            // Unparseable content makes the first ticks fail before any valid table exists.
            File.WriteAllText(locks, "not a lock table");
            const string url = "http://127.0.0.1:5091/";

            // A zero due time and a 100 ms period start ticking at once and repeat quickly after
            // each failure.
            _ = Task.Run(() => ServiceProgram.Main(DependencyFactory.Instance, new[]
            {
                "--Urls=" + url, "--Archive=" + archive, "--LockManager:CheckPeriod=60",
                "--LockManager:Timer:DueTime=00:00:00", "--LockManager:Timer:Period=00:00:00.100"
            }));
            // Any HTTP response, whatever its status, counts as the service being up.
            AssetManagerService.WaitFor(() => new HttpClient().GetAsync(url).Result != null);
            // The delay lets several ticks run against the bad file before it is replaced.
            Task.Delay(500).Wait();
            // The stale entry was renewed 61 seconds back, one more than the CheckPeriod value of
            // 60; the other entry is current.
            File.WriteAllText(locks, JsonConvert.SerializeObject(new[]
            {
                new { Name = "stale", Renewed = DateTime.UtcNow.AddSeconds(-61) },
                new { Name = "renewed", Renewed = DateTime.UtcNow }
            }));
            AssetManagerService.WaitFor(() => !File.ReadAllText(locks).Contains("stale"));

            Assert.DoesNotContain("stale", File.ReadAllText(locks));
            Assert.Contains("renewed", File.ReadAllText(locks));
        }
    }
}
