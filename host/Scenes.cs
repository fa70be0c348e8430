/*
 * Supplies the scene table that Game.Start fills before booting. Each scene name maps to its root
 * objects, each given by an object name followed by the type names of its scripts as strings. Boot
 * holds one object, Title three, and the collection, minimap and gameplay scenes hold the objects
 * those flows load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lannodex.Host
{
    /// <summary>
    /// The scene table, in place of the engine's scene files: each scene's root objects with their scripts.
    /// </summary>
    internal static class Scenes
    {
        /// <summary>
        /// Name of the boot scene. Game.Start passes it to Player.Boot, and Fill keys the boot
        /// entry by it, so the two always agree.
        /// </summary>
        public const string Boot = "Boot";

        public static void Fill(IDictionary<string, SceneObject[]> table)
        {
            // Indexer assignment replaces any existing entry, so filling twice still leaves one
            // entry per scene.
            table[Boot] = new[]
            {
                new SceneObject("LannodexDynamoDB", "QuameVio.Lannodex.LannodexDynamoDB")
            };
            table["Title"] = new[]
            {
                new SceneObject("TitleScreen", "QuameVio.Lannodex.TitleScreenController"),
                new SceneObject("ABTestingCheck", "QuameVio.Lannodex.ABTestingCheck"),
                new SceneObject("MivilinInventory", "QuameVio.Lannodex.MivilinInventory")
            };
            // Some type names carry a namespace and some do not; engine types such as the camera
            // and the UI button appear by full name.
            table["Collection"] = new[]
            {
                new SceneObject("Main Camera", "UnityEngine.Camera"),
                new SceneObject("PapaQuestHUD", "QuameVio.Lannodex.PapaQuestHUD", "QuameVio.Lannodex.PapaQuestService", "UnityEngine.UI.Button"),
                new SceneObject("CollectionController", "PlayMakerFSM"),
                new SceneObject("CollectionHud", "QuameVio.Lannodex.CollectionHudManager", "QuameVio.Lannodex.MivilinInventory",
                    "QuameVio.Lannodex.PinchToZoom", "MissionService", "RewardedAdFreeCoins"),
                new SceneObject("LannodexSpineBuilder", "QuameVio.Lannodex.LannodexSpineBuilder"),
                new SceneObject("CollectionVideoAttachment", "RewardedVideoAttachment"),
                new SceneObject("Cheats", "Cheats", "DynamoLookupPresenter", "AddPlayersInChallengeCheat")
            };
            table["LannodexMiniMap"] = new[]
            {
                new SceneObject("Minimap", "MinimapView", "MinimapScene")
            };
            table["LannodexGameplay"] = new[]
            {
                new SceneObject("Game", "QuameVio.Lannodex.MivilinGameInitializer", "QuameVio.Lannodex.LannodexActualGame",
                    "QuameVio.Lannodex.WinCelebrationBackground", "QuameVio.Lannodex.PapaQuestService"),
                new SceneObject("RewardedVideoAttachment", "RewardedVideoAttachment")
            };
        }
    }
}
