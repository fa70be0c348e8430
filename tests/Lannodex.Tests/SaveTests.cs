/*
 * Tests the save service against a device folder and a cloud folder of per-player JSON records,
 * all written into the session home before the game starts. Device writes a fixed device id, an
 * optional local save and cloud records; Sync waits out the game's own start-up sync, runs one
 * more sync and checks its callback; CloudRecord reads a record back. The tests cover a save kept
 * into a new run, the field merge rules, moving a record to the hashed device id, and an
 * unparseable cloud record.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lannodex.Tests
{
    public class SaveTests
    {
        private const string DeviceId = "test-device";

        /// <summary>
        /// The lowercase hex SHA-256 of the UTF-8 device id, 64 characters long. The tests expect
        /// the game to use it as both the cloud record's file name and its playerId.
        /// </summary>
        private static string HashedDeviceId
        {
            get { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(DeviceId))).ToLowerInvariant(); }
        }

        /// <summary>A device with a fixed id, a local save and cloud records, written before the start.</summary>
        private static Action<string> Device(string localSave, params (string id, string record)[] cloud)
        {
            return home =>
            {
                Directory.CreateDirectory(Path.Combine(home, "device"));
                File.WriteAllText(Path.Combine(home, "device", "device-id"), DeviceId);
                // A null localSave leaves no local file, as on a first run on this device. The
                // cloud players folder is created even when there are no records.
                if (localSave != null)
                {
                    File.WriteAllText(Path.Combine(home, "device", "LannodexPlayerData.json"), localSave);
                }
                Directory.CreateDirectory(Path.Combine(home, "cloud", "players"));
                foreach (var (id, record) in cloud)
                {
                    File.WriteAllText(Path.Combine(home, "cloud", "players", id + ".json"), record);
                }
            };
        }

        /// <summary>Syncs once the title's own sync is done, and checks the sync's answer.</summary>
        private static dynamic Sync(Session session, bool expected = true)
        {
            // Waiting first lets the start-up sync finish, so this sync doesn't overlap it.
            session.Run("wait 1");
            dynamic saveService = session.Static("QuameVio.Lannodex.LannodexSaveService", "Instance");
            // The result stays null if the callback hasn't run by the end of the second wait, and
            // null never equals the expected bool, so the assertion fails.
            bool? result = null;
            saveService.SyncPlayerData(new Action<bool>(ok => result = ok));
            session.Run("wait 1");
            Assert.Equal(expected, result);
            return saveService;
        }

        private static JObject CloudRecord(Session session, string id)
        {
            string path = Path.Combine(session.Home, "cloud", "players", id + ".json");
            // Returns null for a missing file, which lets tests check that a record was deleted.
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
        }

        [Fact]
        public void ASaveIsThereInTheNextRunAndASyncMergesLocalAndCloud()
        {
            string home;
            using (var session = new Session(Device(null, (HashedDeviceId, "{\"highestLevelCompletedIndex\": 7, \"earnedFacebookIncent\": true}"))))
            {
                home = session.Home;
                dynamic saveService = Sync(session);
                Assert.Equal(7, (int)saveService.playerData.highestLevelCompletedIndex);
                Assert.True((bool)saveService.playerData.earnedFacebookIncent);
                JObject cloud = CloudRecord(session, HashedDeviceId);
                Assert.Equal(7, (int)cloud["highestLevelCompletedIndex"]);
                Assert.Equal(HashedDeviceId, (string)cloud["playerId"]);

                saveService.playerData.hearts = 3;
                saveService.Save(false);
                // Dispose deletes Home, so the folder is moved aside first and moved back
                // afterwards, keeping the saved files for the next run.
                Directory.Move(home, home + ".kept");
            }
            Directory.Move(home + ".kept", home);
            // The next session copies the kept home into a new folder. Hearts of 3 come from the
            // local save, and level 7 from the earlier merge.
            using (var next = new Session(Session.CopyOf(home)))
            {
                dynamic saveService = next.Static("QuameVio.Lannodex.LannodexSaveService", "Instance");
                Assert.Equal(3, (int)saveService.playerData.hearts);
                Assert.Equal(7, (int)saveService.playerData.highestLevelCompletedIndex);
            }
            // The original home is owned by neither session, so it is deleted here.
            Directory.Delete(home, true);
        }

        [Fact]
        public void TheMergeOrsFlagsMaxesCountersUnionsListsAndFollowsTheLaterHeartTimer()
        {
            const string local = @"{
                ""playerId"": ""HASH"", ""shopFTUEPopupShown"": true, ""highestLevelCompletedIndex"": 4, ""challengeCrownsAcquired"": 9,
                ""activePapaQuestId"": ""win5"", ""activePapaQuestProgress"": 2, ""papaQuestFtueSeen"": true,
                ""unlockedNPCs"": [""PapaMivilin"", ""Brainy""], ""completedFtues"": [""a""],
                ""UnlockedCollectionLocations"": [""villageLocation""],
                ""hearts"": 2, ""heartReplenishStartTime"": ""2026-01-01T10:00:00"",
                ""placematPositions"": { ""npcs"": [
                    { ""uniqueNpcId"": ""PapaMivilin"", ""npcId"": ""PapaMivilin"", ""location"": ""villageLocation"", ""tilePosition"": { ""x"": 1, ""y"": 1 } } ] } }";
            const string remote = @"{
                ""playerId"": ""HASH"", ""isTester"": true, ""highestLevelCompletedIndex"": 6, ""challengeCrownsAcquired"": 3,
                ""activePapaQuestId"": ""win5"", ""activePapaQuestProgress"": 3,
                ""unlockedNPCs"": [""Brainy"", ""Hefty""], ""completedFtues"": [""b""],
                ""UnlockedCollectionLocations"": [""villageLocation"", ""winterLocation""],
                ""hearts"": 5, ""heartReplenishStartTime"": ""2026-01-01T12:00:00"",
                ""placematPositions"": { ""npcs"": [
                    { ""uniqueNpcId"": ""PapaMivilin"", ""npcId"": ""PapaMivilin"", ""location"": ""villageLocation"", ""tilePosition"": { ""x"": 2, ""y"": 2 } },
                    { ""uniqueNpcId"": ""Hefty"", ""npcId"": ""Hefty"", ""location"": ""winterLocation"", ""tilePosition"": { ""x"": 3, ""y"": 3 } } ] } }";
            using (var session = new Session(Device(local.Replace("HASH", HashedDeviceId), (HashedDeviceId, remote.Replace("HASH", HashedDeviceId)))))
            {
                // Traced from the two records: flags are ORed (shopFTUEPopupShown only local,
                // isTester only remote); level is max(4, 6) = 6; crowns are max(9, 3) = 9; the
                // lists are united in local order, then new remote entries, so [PapaMivilin,
                // Brainy] with [Brainy, Hefty] gives PapaMivilin, Brainy, Hefty; the remote heart
                // timer at 12:00 is later than 10:00, so its 5 hearts win; quest progress is
                // max(2, 3) = 3.
                dynamic data = Sync(session).playerData;
                Assert.True((bool)data.shopFTUEPopupShown);
                Assert.True((bool)data.isTester);
                Assert.Equal(6, (int)data.highestLevelCompletedIndex);
                Assert.Equal(9, (int)data.challengeCrownsAcquired);
                Assert.Equal(new[] { "PapaMivilin", "Brainy", "Hefty" }, ((System.Collections.Generic.IEnumerable<string>)data.unlockedNPCs).ToArray());
                Assert.Equal(new[] { "a", "b" }, ((System.Collections.Generic.IEnumerable<string>)data.completedFtues).ToArray());
                Assert.Equal(5, (int)data.hearts);
                Assert.Equal("win5", (string)data.activePapaQuestId);
                Assert.Equal(3, (int)data.activePapaQuestProgress);
                Assert.True((bool)data.papaQuestFtueSeen);

                // Remote holds more placements, so its entries win by id; each keeps its own tile.
                JArray npcs = (JArray)CloudRecord(session, HashedDeviceId)["placematPositions"]["npcs"];
                // Merging the local list of one entry into the remote list of two by id gives two
                // entries, with PapaMivilin at remote's x of 2.
                Assert.Equal(2, npcs.Count);
                Assert.Equal(2, (int)npcs.Single(n => (string)n["uniqueNpcId"] == "PapaMivilin")["tilePosition"]["x"]);
                JToken hefty = npcs.Single(n => (string)n["uniqueNpcId"] == "Hefty");
                Assert.Equal("winterLocation", (string)hefty["location"]);
                Assert.Equal(3, (int)hefty["tilePosition"]["y"]);
            }
            // As many placements on each side: a cloud one missing here keeps its own place, and a
            // different minimap event here keeps its own start.
            string sameLength = local.Replace(@"""x"": 1, ""y"": 1 } } ] } }", @"""x"": 1, ""y"": 1 } },
                    { ""uniqueNpcId"": ""Brainy"", ""npcId"": ""Brainy"", ""location"": ""villageLocation"", ""tilePosition"": { ""x"": 4, ""y"": 4 } } ] },
                ""activeMinimapEventId"": ""m2"", ""activeMinimapEventStartTime"": ""2026-02-01T00:00:00"" }");
            // sameLength adds Brainy to the local list, so each side has two placements, and it
            // adds local event m2 starting in February. otherEvent gives the cloud event m1
            // starting in January.
            string otherEvent = remote.Replace(@"""hearts"": 5,", @"""hearts"": 5, ""activeMinimapEventId"": ""m1"", ""activeMinimapEventStartTime"": ""2026-01-01T00:00:00"",");
            using (var session = new Session(Device(sameLength.Replace("HASH", HashedDeviceId), (HashedDeviceId, otherEvent.Replace("HASH", HashedDeviceId)))))
            {
                dynamic data = Sync(session).playerData;
                // Month 2 shows that the local event's start was kept.
                Assert.Equal(2, ((DateTime)data.activeMinimapEventStartTime).Month);
                JToken hefty = ((JArray)CloudRecord(session, HashedDeviceId)["placematPositions"]["npcs"]).Single(n => (string)n["uniqueNpcId"] == "Hefty");
                Assert.Equal("winterLocation", (string)hefty["location"]);
            }
        }

        [Fact]
        public void ASyncThatMovesTheRecordToANewIdDeletesTheOldRecord()
        {
            // Both sides carry old-id, which differs from the hashed device id. After the sync the
            // record lives only under the hashed id.
            using (var session = new Session(Device("{\"playerId\": \"old-id\", \"hearts\": 4}", ("old-id", "{\"playerId\": \"old-id\", \"hearts\": 1}"))))
            {
                Sync(session);
                Assert.Null(CloudRecord(session, "old-id"));
                Assert.Equal(HashedDeviceId, (string)CloudRecord(session, HashedDeviceId)["playerId"]);
            }
        }
    
        [Fact]
        public void ACorruptedCloudRecordFailsTheSyncAndKeepsBothSides()
        {
            // The cloud record can't be parsed, so the sync reports false. The local hearts of 4
            // stay, and the cloud file is left unchanged.
            using (var session = new Session(Device("{\"playerId\": \"HASH\", \"hearts\": 4}".Replace("HASH", HashedDeviceId), (HashedDeviceId, "{ not json"))))
            {
                dynamic saveService = Sync(session, false);
                Assert.Equal(4, (int)saveService.playerData.hearts);
                Assert.Equal("{ not json", File.ReadAllText(Path.Combine(session.Home, "cloud", "players", HashedDeviceId + ".json")));
            }
        }
    }
}
