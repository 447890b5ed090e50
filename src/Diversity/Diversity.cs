using BepInEx;
using BepInEx.Logging;
using Diversity.Patches;
using HarmonyLib;
using UnityEngine;

namespace Diversity
{
    /// <summary>
    /// The plug-in: BepInEx loads it and calls <see cref="Awake"/>
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Diversity : BaseUnityPlugin
    {
        public const string GUID = "Diversity";
        public const string NAME = "Diversity";
        public const string VERSION = "1.0.0";

        public static ManualLogSource mls;
        public static EnemyType longBoiType;

        private readonly Harmony harmony = new Harmony(GUID);

        private void Awake()
        {
            mls = BepInEx.Logging.Logger.CreateLogSource(NAME);

            // The patches read the configuration and the assets in static initialisers: load them first
            Configuration.Load(Config);
            Content.Load();

            // Register the Walker
            longBoiType = Content.MainAssets.LoadAsset<EnemyType>("Assets/custom/diversity/walker/LongBoiType.asset");
            GameObject longBoi = Content.MainAssets.LoadAsset<GameObject>("Assets/custom/diversity/walker/LongBoi.prefab");
            GameNetworkManagerPatch.RegisterPrefab(longBoi);

            harmony.PatchAll();
            mls.LogInfo($"{NAME} {VERSION} loaded, patches applied.");
        }
    }
}
