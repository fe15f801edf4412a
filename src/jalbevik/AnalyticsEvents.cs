/*
 * String names for analytics events, grouped as general game flow, multiplayer, lifeblocks, items,
 * tools, progression, creatures and world events. Each is a const, so the compiler copies the
 * string into every caller. Changing a value therefore renames that event only where callers are
 * rebuilt.
 */
namespace jalbevik
{
    public static class AnalyticsEvents
    {
        // general game -----------------------
        public const string SaveAndQuit = "saveAndQuit";
        public const string LoadingSceneStarted = "loadingSceneStarted";
        public const string GameSceneStarted = "gameSceneStarted";
        /// <summary>
        /// Identifier and value differ here, as they also do for GameStarted, WhistleCommandGiven,
        /// CreatureAteFood and EggBroken; match logged data by the string, not the identifier.
        /// </summary>
        public const string ShowHelp = "helpDisplayed";
        public const string ShowOptions = "optionsDisplayed";
        public const string GameStarted = "gameBegun";
        public const string GameLoaded = "gameLoaded";
        public const string ClientDevice = "clientDevice";
        public const string NewPlayer = "newPlayer";

        // multiplayer -------------------------
        public const string HostedMultiplayer = "hostedMultiplayer";
        public const string AttemptedToJoinMultiplayer = "attemptedToJoinMultiplayer";
        public const string JoinedMultiplayer = "joinedMultiplayer";

        // lifeblocks --------------
        public const string LifeblockAdded = "lifeblockAdded";

        // items --------------
        public const string ItemThrown = "itemThrown";
        public const string ItemPickup = "itemPickedUp";
        public const string ItemUsed = "itemUsed";
        public const string ItemPlaced = "itemPlaced";
        public const string ItemCrafted = "itemCrafted";

        // Tools --------------
        public const string WhistleCommandGiven = "whistleCommandSent";
        public const string WhistleCommandRecieved = "whistleCommandRecieved";

        // progression -------------
        public const string DayCompleted = "dayCompleted";
        /// <summary>
        /// A separate event name from DayCompleted, so the two are counted apart.
        /// </summary>
        public const string DayCompletedCounts = "dayCompletedCounts";
        public const string PlayerDied = "playerDied";

        // creature -----------
        public const string PlayerRideCreature = "creatureRidden";
        public const string CreatureCreated = "creatureCreated";
        public const string CreatureTamed = "creatureTamed";
        public const string CreatureDied = "creatureDied";
        public const string CreatureAteFood = "creatureFed";
        public const string CreatureRetrievedBall = "creatureRetrievedBall";

        // world events ------------
        public const string EggBroken = "eggsBroken";
        public const string BreakableBroken = "breakableBroken";
    }
}
