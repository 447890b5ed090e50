/*
 * Holds every setting of the plug-in as a static ConfigEntry and binds them all in Load.
 * Diversity.Awake calls Load before it loads assets and applies patches. Each Bind pairs a section
 * and key with a default: a value already in the config file is returned, and otherwise the
 * default is written to the file. Until Load runs, every field is null, so code that reads Value
 * must run after the plug-in has woken.
 */
using BepInEx.Configuration;

namespace Diversity
{
    /// <summary>
    /// The plug-in's settings, bound to its config file
    /// </summary>
    public static class Configuration
    {
        public static ConfigEntry<bool> walker;
        public static ConfigEntry<int> walkerChance;

        public static ConfigEntry<bool> brakenRevamp;
        public static ConfigEntry<float> brakenRange;
        public static ConfigEntry<float> breakerChance;
        public static ConfigEntry<bool> brakenAnger;
        public static ConfigEntry<float> brakenAngerTime;
        public static ConfigEntry<bool> chaseTriggerer;
        public static ConfigEntry<bool> brakenSpace;
        public static ConfigEntry<bool> brakenSnatchCompatibility;

        public static ConfigEntry<bool> hydrogeneRevamp;
        public static ConfigEntry<bool> centipedeRevamp;
        public static ConfigEntry<int> clickAmount;
        public static ConfigEntry<bool> crawlerRevamp;
        public static ConfigEntry<float> crawlerSlowAmount;
        public static ConfigEntry<bool> spiderRevamp;

        public static ConfigEntry<bool> dressGirlRevamp;
        public static ConfigEntry<bool> dressGirlIsolation;
        public static ConfigEntry<float> walkieTalkieFrequency;

        public static ConfigEntry<bool> speaker;
        public static ConfigEntry<bool> shipCutscene;

        /// <summary>
        /// Changing a section or key string here creates a new entry with its default, and a value
        /// saved under the old name is no longer read. Changing a field's type changes how the
        /// saved text is parsed.
        /// </summary>
        public static void Load(ConfigFile config)
        {
            walker = config.Bind("Walker", "Walker", true, "Adds the Walker to every level.");
            // The 0 to 100 range appears only in the description; the bound value is whatever the
            // file holds.
            walkerChance = config.Bind("Walker", "WalkerChance", 30, "The Walker's spawn rarity, from 0 to 100.");

            brakenRevamp = config.Bind("Bracken", "BrakenRevamp", true, "The Bracken's aura: lights flicker, flashlights dim and radar boosters switch off near it.");
            brakenRange = config.Bind("Bracken", "BrakenRange", 15f, "The range of the Bracken's aura.");
            // This is a percent, so 10 means one chance in ten, unlike crawlerSlowAmount, which is
            // a fraction from 0 to 1.
            breakerChance = config.Bind("Bracken", "BreakerChance", 10f, "The chance, in percent, that the Bracken trips the breaker every 200 seconds.");
            brakenAnger = config.Bind("Bracken", "BrakenAnger", true, "Switching the breaker near the Bracken angers it.");
            brakenAngerTime = config.Bind("Bracken", "BrakenAngerTime", 20f, "How long the Bracken stays angered.");
            chaseTriggerer = config.Bind("Bracken", "ChaseTriggerer", true, "The angered Bracken chases the player who angered it.");
            brakenSpace = config.Bind("Bracken", "BrakenSpace", true, "The Bracken takes the player it catches to its rooms.");
            // This is the only Bracken switch that defaults to false.
            brakenSnatchCompatibility = config.Bind("Bracken", "BrakenSnatchCompatibility", false, "Takes the player to the rooms after the neck snap, for other Bracken mods.");

            hydrogeneRevamp = config.Bind("Hydrogene", "HydrogeneRevamp", true, "The Hydrogene pulls props into itself.");
            centipedeRevamp = config.Bind("Centipede", "CentipedeRevamp", true, "Clicking shakes the Centipede off.");
            clickAmount = config.Bind("Centipede", "ClickAmount", 10, "How many clicks shake the Centipede off.");
            crawlerRevamp = config.Bind("Thumper", "CrawlerRevamp", true, "A hit slows the Thumper down.");
            crawlerSlowAmount = config.Bind("Thumper", "CrawlerSlowAmount", 0.5f, "How much of its speed a hit Thumper loses, from 0 to 1.");
            spiderRevamp = config.Bind("Spider", "SpiderRevamp", true, "A hit slows the Spider down.");

            // The section name contains a space, so it appears as [Ghost Girl] in the file.
            dressGirlRevamp = config.Bind("Ghost Girl", "DressGirlRevamp", true, "The Ghost Girl speaks through the haunted player's walkie-talkie.");
            dressGirlIsolation = config.Bind("Ghost Girl", "DressGirlIsolation", true, "The haunted player cannot hear the others while she chases.");
            walkieTalkieFrequency = config.Bind("Ghost Girl", "WalkieTalkieFrequency", 1f, "Scales the time between her walkie-talkie lines.");

            speaker = config.Bind("Misc", "Speaker", true, "The ship's speaker gets its own lines.");
            shipCutscene = config.Bind("Misc", "ShipCutscene", true, "Plays the ship cutscene on landing.");
        }
    }
}
