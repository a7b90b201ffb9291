/*
 * Keeps the player's progress and economy as static state and stores it in PlayerPrefs:
 * per-package level scores and stars, power-up stock and limits, one-time deal flags, lives,
 * credits and lifetime counters. Load pulls parallel arrays through LoadPref, rebuilds the
 * dictionaries, then runs UpdateLives to grant lives regenerated since the stored timestamp. Many
 * setters and mutators end in Save, which rewrites every array through SavePref and only then
 * raises OnSaveDataChanged, so listeners see state that is already written. Local wins and server
 * progress from GetProgress both go through SaveScore and SaveStars, where a stored value is only
 * replaced by a higher one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class SaveData
{
    public delegate void OnSaveDataChangedDelegate();
    /// <summary>
    /// Raised by Save after every write, so a handler may be called many times in a row when one
    /// action changes several values.
    /// </summary>
    public static event OnSaveDataChangedDelegate OnSaveDataChanged;
    
    /// <summary>
    /// Scores and stars for one package, both keyed by level number; SavePref and Load pair the two
    /// by position, so they are expected to hold the same levels.
    /// </summary>
    public class PackageSaveData {
        public Dictionary<int, int> LevelScores = new Dictionary<int, int>();
        public Dictionary<int, int> LevelStars = new Dictionary<int, int>();
    }
    
    /// <summary>
    /// Keyed by package name; the "Master" package is stored under unprefixed PlayerPrefs keys, the
    /// others under "&lt;name&gt;_" keys.
    /// </summary>
    public static Dictionary<string, PackageSaveData> packageSaveData = new Dictionary<string, PackageSaveData>();
    /// <summary>
    /// Current stock per power-up ID; SetPowerUpInventory clamps writes to the matching entry in
    /// PowerUpsLimitDict.
    /// </summary>
    public static Dictionary<string, int> PowerUpsDict = new Dictionary<string, int>();
    public static Dictionary<string, int> PowerUpsLimitDict = new Dictionary<string, int>();
    /// <summary>
    /// Deal ID to claimed flag; an ID that is asked about but never claimed is stored as false.
    /// </summary>
    public static Dictionary<string, bool> OneTimeDeals = new Dictionary<string, bool>();
    
    public const int LIFE_REGEN_SECONDS = 1200;
    public const int LIFE_MAXIMUM = 5;
    public const string IAP_EXTRA_LIVES = "com.renvilia.ZombieMadness.ExtraLives";
    
    private const int BACKPACK_UPGRADE_LIMIT = 999;
    
    public const string OTD_FREE_HAMMER = "OTD_FREE_HAMMER";
    public const string OTD_FREE_GRENADE = "OTD_FREE_GRENADE";
    public const string OTD_FREE_PROTECTOR = "OTD_FREE_PROTECTOR";
    private const string THREE_STAR_WIN_COUNT = "ThreeStarWinCount";
    private const string LAST_REVIEWED_VERSION = "LastReviewedVersion";
    private const int WIN_COUNT_FOR_REVIEW = 10;
    
    private const string LEADERBOARD_GIFT_PREFIX = "LeaderboardGiftUser_";
    
    /// <summary>
    /// Written directly by LoadPref; every other change goes through the Lives setter.
    /// </summary>
    private static int mLives = 0;
    public static int Lives
    {
        get { return mLives; }
        set
        {
            // Spending the first life from a full stock starts the regeneration timer, e.g. going
            // from 5 to 4 sets nextLife to now plus 1200 seconds; below the maximum the running
            // timer is left alone.
            if (mLives == LIFE_MAXIMUM && value < mLives)
            {
                PlayerPrefs.SetString("nextLife", DateTimeString(DateTime.Now.AddSeconds(LIFE_REGEN_SECONDS)));
            }

            // Values above the maximum are capped, e.g. setting 7 stores 5; values below zero are
            // not raised.
            mLives = Mathf.Min(value, LIFE_MAXIMUM);

            Save();
        }
    }
    /// <summary>
    /// Seconds until the next life, as computed at the end of UpdateLives.
    /// </summary>
    public static int RegenCounter = 0; // Not being saved!
    
    private static int mCredits = 0;
    /// <summary>
    /// Unlike the counters below, this setter does not save; a new value reaches PlayerPrefs at the
    /// next Save from any caller.
    /// </summary>
    public static int Credits
    {
        get { return mCredits; }
        set {
            mCredits = value;
        }
    }
    
    private static int mCapacityUpgrades = 0;
    public static int CapacityUpgrades
    {
        get { return mCapacityUpgrades; }
        set {
            mCapacityUpgrades = value;
        }
    }
    
    private static void TriggerSaveDataChanged()
    {
        if (OnSaveDataChanged != null) {
            OnSaveDataChanged();
        }
    }
    
    /// <summary>
    /// Keeps the best score per level: with 500 stored, 600 replaces it, while 500 or 400 returns
    /// early without saving. Pass shouldSave false to batch several writes under one Save.
    /// </summary>
    public static void SaveScore(PuzzleData levelData, int score, bool shouldSave = true)
    {
        // A package with no entry yet (never played here, or cleared by a reset) gets one.
        if (!packageSaveData.ContainsKey(levelData.Package.name)) { packageSaveData.Add(levelData.Package.name, new PackageSaveData()); }
        if (packageSaveData[levelData.Package.name].LevelScores.ContainsKey(levelData.Level))
        {
            // Strictly greater only; an equal score counts as already recorded.
            if (score > packageSaveData[levelData.Package.name].LevelScores[levelData.Level])
            {
                // Removed before the Add below, because Dictionary.Add throws on an existing key.
                packageSaveData[levelData.Package.name].LevelScores.Remove(levelData.Level);
            }
            else
            {
                if (Debug.isDebugBuild) { Debug.Log("Higher high score exists"); }
                return;
            }
        }

        packageSaveData[levelData.Package.name].LevelScores.Add(levelData.Level, score);
        if (Debug.isDebugBuild) { Debug.Log("Registering new high score"); }
        
        if (shouldSave) { Save(); }
    }

    /// <summary>
    /// Returns 0 for an unknown package or an unplayed level, the same value SendLocalProgress
    /// treats as not played.
    /// </summary>
    public static int GetScore(PuzzleData levelData)
    {
        if (packageSaveData.ContainsKey (levelData.Package.name)
            && packageSaveData[levelData.Package.name].LevelScores.ContainsKey(levelData.Level)) { 
            return packageSaveData[levelData.Package.name].LevelScores[levelData.Level]; 
        }
        else { return 0; }
    }

    public static void SaveStars(PuzzleData levelData, int stars, bool shouldSave = true)
    {
        // Same rules as SaveScore: a missing package entry is added, and only strictly more stars
        // replace the stored count.
        if (!packageSaveData.ContainsKey(levelData.Package.name)) { packageSaveData.Add(levelData.Package.name, new PackageSaveData()); }
        if (packageSaveData[levelData.Package.name].LevelStars.ContainsKey(levelData.Level))
        {
            if (stars > packageSaveData[levelData.Package.name].LevelStars[levelData.Level])
            {
                packageSaveData[levelData.Package.name].LevelStars.Remove(levelData.Level);
            }
            else
            {
                if (Debug.isDebugBuild) { Debug.Log("Higher star score exists"); }
                return;
            }
        }

        packageSaveData[levelData.Package.name].LevelStars.Add(levelData.Level, stars);
        if (Debug.isDebugBuild) { Debug.Log("Registering new star score"); }

        if (shouldSave) { Save(); }
    }

    public static int GetStars(PuzzleData levelData)
    {
        if (packageSaveData.ContainsKey(levelData.Package.name)
            && packageSaveData[levelData.Package.name].LevelStars.ContainsKey(levelData.Level)) { 
            return packageSaveData[levelData.Package.name].LevelStars[levelData.Level]; 
        }
        else { return 0; }
    }
    
    /// <summary>
    /// Largest level number that has a score, or 0 when the package has none; gaps are not checked,
    /// so levels 1, 2 and 7 give 7.
    /// </summary>
    public static int GetHighestLevel(PuzzlePackage package)
    {
        int highest = 0;
        
        if (packageSaveData.ContainsKey(package.name))
        {
            foreach (int key in packageSaveData[package.name].LevelScores.Keys)
            {
                if (key > highest)
                {
                    highest = key;
                }
            }
        }
        
        return highest;
    }
    
    /// <summary>
    /// Sums stars over the levels that have a star entry, skipping any level number the package no
    /// longer has data for.
    /// </summary>
    public static int GetTotalStars(PuzzlePackage package)
    {
        int stars = 0;
        
        if (packageSaveData.ContainsKey(package.name))
        {
            foreach (int level in packageSaveData[package.name].LevelStars.Keys)
            {
                PuzzleData levelData = package.GetLevelData(level);
                if (levelData != null)
                {
                    stars += GetStars(levelData);
                }
            }
        }
        
        return stars;
    }
    
    /// <summary>
    /// Each of these counters saves on every set, so incrementing one writes all of PlayerPrefs and
    /// raises OnSaveDataChanged.
    /// </summary>
    private static int mZombiesKilled = 0;
    public static int TotalZombiesKilled
    {
        get { return mZombiesKilled; }
        set
        {
            mZombiesKilled = value;
            Save();
        }
    }
    
    private static int mBossesKilled = 0;
    public static int TotalBossesKilled
    {
        get { return mBossesKilled; }
        set
        {
            mBossesKilled = value;
            Save();
        }
    }
    
    private static int mSniperShotsUsed = 0;
    public static int TotalSniperShotsUsed
    {
        get { return mSniperShotsUsed; }
        set
        {
            mSniperShotsUsed = value;
            Save();
        }
    }
    
    private static int mGrenadesUsed = 0;
    public static int TotalGrenadesUsed
    {
        get { return mGrenadesUsed; }
        set
        {
            mGrenadesUsed = value;
            Save();
        }
    }
    
    private static int mBodyguardsUsed = 0;
    public static int TotalBodyguardsUsed
    {
        get { return mBodyguardsUsed; }
        set
        {
            mBodyguardsUsed = value;
            Save();
        }
    }

    /// <summary>
    /// Replaces an item's stock, clamped to its limit, and saves.
    /// </summary>
    public static void SetPowerUpInventory(string item, int qty)
    {
        // A missing limit seeds the defaults for the three game power-ups, which is what lets the
        // indexer below find a limit for those IDs.
        if (!PowerUpsLimitDict.ContainsKey(item)) {
            SetPowerUpLimit("pu_game_hammer", PowerUps.DefaultCapacityForPowerupID("pu_game_hammer"));
            SetPowerUpLimit("pu_game_grenade", PowerUps.DefaultCapacityForPowerupID("pu_game_grenade"));
            SetPowerUpLimit("pu_game_reinforce", PowerUps.DefaultCapacityForPowerupID("pu_game_reinforce"));
        }
        
        // Clamps to the limit, e.g. qty 8 with limit 6 stores 6; nothing raises a negative qty.
        if (qty > PowerUpsLimitDict[item]) {
            qty = PowerUpsLimitDict[item];
            
            if (Debug.isDebugBuild) { Debug.Log(item + " max: " + PowerUpsLimitDict[item]); }
        }

        if (PowerUpsDict.ContainsKey(item)) {
            PowerUpsDict.Remove(item);
        }

        PowerUpsDict.Add(item, qty);

        Save();
    }

    /// <summary>
    /// Reading an unknown item adds a zero entry to the dictionary without saving; it is written at
    /// the next Save.
    /// </summary>
    public static int GetPowerUpInventory(string item)
    {
        if (PowerUpsDict.ContainsKey(item)){
            return PowerUpsDict[item];
        }
        else {
            PowerUpsDict.Add(item, 0);
            return 0;
        }
    }

    public delegate void AddPowerUpDelegate(bool added);
    /// <summary>
    /// Adds within the limit at once; above it, offers a capacity-upgrade purchase and reports
    /// through onAddPowerUp whether the items were added. Example: stock 5, add 2, limit 6 gives 7
    /// over 6, so the purchase path runs.
    /// </summary>
    public static void AddPowerUpInventory(PowerUps.Type type, int add, AddPowerUpDelegate onAddPowerUp = null)
    {
        string item = PowerUps.TypeToID(type);
        
        int current = GetPowerUpInventory(item);
        int limit = GetPowerUpLimit(item);
        
        // Equal to the limit still fits, e.g. stock 4 plus 2 with limit 6.
        if (current+add <= limit) {
            // Doesn't exceed limit
            SetPowerUpInventory(item, current+add);
            
            if (onAddPowerUp != null) {
                onAddPowerUp(true);
            }
        }
        else {
            // Exceeds limit!
            CurrencyManager.UpgradeDelegate onUpgrade = delegate(bool upgraded) {
                // Runs when the purchase flow finishes; current was read before the purchase, so
                // the new count is based on that earlier stock, and SetPowerUpInventory still
                // clamps it to the limit in force at that moment.
                if (upgraded) {
                    SetPowerUpInventory(item, current+add);

                    if (onAddPowerUp != null) {
                        onAddPowerUp(true);
                    }
                }
                else {
                    // The player failed to upgrade, nothing happens
                    if (onAddPowerUp != null) {
                        onAddPowerUp(false);
                    }
                }
            };
            
            SingletonMonoBehaviour<CurrencyManager>.Instance.BuyCapacityUpgrade(onUpgrade, false, true, PowerUps.SpriteForPowerup(type));
        }
        
        // Runs right after the purchase is started, before onUpgrade is called, so this save does
        // not include the added items.
        Save();
    }

    /// <summary>
    /// Only subtracts when some stock exists; SetPowerUpInventory saves and this saves again.
    /// </summary>
    public static void RemovePowerUpInventory(string item, int qty)
    {
        if (GetPowerUpInventory(item) > 0) {
            SetPowerUpInventory (item, GetPowerUpInventory (item) - qty);
        }
        Save();
    }

    /// <summary>
    /// Overwrites a limit without touching current stock, so lowering a limit leaves a larger stock
    /// in place until the next SetPowerUpInventory clamps it.
    /// </summary>
    public static void SetPowerUpLimit(string item, int qty)
    {
        if (PowerUpsLimitDict.ContainsKey(item)) {
            PowerUpsLimitDict.Remove(item);
        }

        PowerUpsLimitDict.Add(item, qty);

        Save();
    }

    /// <summary>
    /// An item with no limit yet gets its default capacity from PowerUps, stored without saving.
    /// </summary>
    public static int GetPowerUpLimit(string item)
    {
        if (!PowerUpsLimitDict.ContainsKey(item)) {
            PowerUpsLimitDict.Add(item, PowerUps.DefaultCapacityForPowerupID(item));
        }

        return PowerUpsLimitDict[item];
    }

    /// <summary>
    /// Raises all three game power-up limits together and counts one capacity upgrade for the
    /// backpack as a whole.
    /// </summary>
    public static void UpgradePowerUpLimits()
    {
        // Upgrades limits maximums
        UpgradePowerUpLimit("pu_game_hammer");
        UpgradePowerUpLimit("pu_game_grenade");
        UpgradePowerUpLimit("pu_game_reinforce");
        
        CapacityUpgrades++;
        
        Save();
    }
    
    private static void UpgradePowerUpLimit(string item)
    {
        int current = GetPowerUpLimit(item);
        // The limit is set to the fixed backpack maximum whatever it was before, so further
        // upgrades leave it at 999.
        SetPowerUpLimit(item, BACKPACK_UPGRADE_LIMIT);
    }

    /// <summary>
    /// Marks a deal claimed, adding the ID if it is new, and saves.
    /// </summary>
    public static void ClaimDeal(string item)
    {
        if (OneTimeDeals.ContainsKey(item))
        {
            OneTimeDeals[item] = true;
        }
        else
        {
            OneTimeDeals.Add(item, true);
        }

        Save();
    }

    /// <summary>
    /// Returns whether the deal was claimed; an unseen ID is recorded as unclaimed and saved, so it
    /// shows up in the stored otd arrays from then on.
    /// </summary>
    public static bool CheckDealHistory(string item)
    {
        if (OneTimeDeals.ContainsKey(item))
        {
            return OneTimeDeals[item];
        }
        else
        {
            OneTimeDeals.Add(item, false);
            Save();
            return false;
        }
    }

    
    
    /// <summary>
    /// Grants lives for each full regeneration interval that has passed since the stored nextLife
    /// time and sets RegenCounter to the seconds left until the next one.
    /// </summary>
    public static void UpdateLives()
    {
        // No stored timer marks a first run: lives are filled and the first timer starts now.
        if (!PlayerPrefs.HasKey("nextLife"))
        {
            Lives = LIFE_MAXIMUM;
            RegenCounter = 0;
            PlayerPrefs.SetInt("playerLives", Lives);
            DateTime nextLife = DateTime.Now.AddSeconds(LIFE_REGEN_SECONDS);
            PlayerPrefs.SetString("nextLife", DateTimeString(nextLife));
            
            if (Debug.isDebugBuild) { Debug.Log("Granted Life - Next Life at " + nextLife.ToString()); }
            PlayerPrefs.Save();
            return;
        }   // Otherwise, check to see if we should give the player a life
        else if (Lives >= LIFE_MAXIMUM){
            // At full lives the timer is not read and RegenCounter keeps its last value.
            return;
        }
        
        // Parsed with the invariant culture, matching how DateTimeString writes it.
        DateTime nextLifeTime = DateTime.Parse(PlayerPrefs.GetString("nextLife"), CultureInfo.InvariantCulture);
        
        // One life per elapsed interval. Example: 2 lives with nextLife 50 minutes ago gives 3
        // (next at -30 min), 4 (next at -10 min), then 5; at the maximum the timer restarts at now
        // plus 20 minutes. Each Lives++ goes through the setter and saves.
        while (Lives < LIFE_MAXIMUM && DateTime.Compare(DateTime.Now, nextLifeTime) > 0)
        {
            Lives++;
            nextLifeTime = nextLifeTime.AddSeconds(LIFE_REGEN_SECONDS);
            
            // At full lives the catch-up schedule is dropped so the next timer starts from now
            // rather than from a past time.
            if (Lives >= LIFE_MAXIMUM) { nextLifeTime = DateTime.Now.AddSeconds(LIFE_REGEN_SECONDS); }
            PlayerPrefs.SetString("nextLife", DateTimeString(nextLifeTime));
            if (Debug.isDebugBuild) { Debug.Log("Granted Life - Next Life at " + nextLifeTime.ToString()); }
            PlayerPrefs.Save();
        }

        // With 1 life and nextLife 50 minutes ago, the loop ends at 4 lives with the next life 10
        // minutes away, so RegenCounter becomes about 600.
        TimeSpan timeToNextLife = nextLifeTime.Subtract(DateTime.Now);
        RegenCounter = (int)timeToNextLife.TotalSeconds;
    }

    private static string DateTimeString(DateTime dateTime)
    {
        // Written and read back in UpdateLives with the invariant culture, whatever the device's
        // date order and separators.
        return dateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }
    
    /// <summary>
    /// Writes first and notifies second, so OnSaveDataChanged handlers read values that are already
    /// stored.
    /// </summary>
    public static void Save() {
        SavePref();
        TriggerSaveDataChanged();
    }
    
    /// <summary>
    /// Uses Add for each package, so it expects packageSaveData not to hold those names yet;
    /// power-up, limit and deal entries instead overwrite any value already in memory.
    /// </summary>
    public static void Load()
    {
        BetterList<string> packages = new BetterList<string>();
        Dictionary<string, BetterList<int>> levels = new Dictionary<string, BetterList<int>>();        
        Dictionary<string, BetterList<int>> scoreList = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> stars = new Dictionary<string, BetterList<int>>();
        BetterList<string> itemList = new BetterList<string>();
        BetterList<int> qtyList = new BetterList<int>();
        BetterList<string> itemLimitTags = new BetterList<string>();
        BetterList<int> itemLimitQty = new BetterList<int>();
        BetterList<string> otdIDs = new BetterList<string>();
        BetterList<bool> otdClaimed = new BetterList<bool>();
        
        LoadPref(ref packages, ref levels, ref scoreList, ref stars, ref itemList, ref qtyList, ref itemLimitTags, ref itemLimitQty, ref otdIDs, ref otdClaimed);

        foreach (string key in packages)
        {
            packageSaveData.Add(key, new PackageSaveData());

            // Scores and stars are matched by index with the level list, so each package's stored
            // star array must be at least as long as its level array.
            for (int i = 0; i < levels[key].size; i++)
            {
                packageSaveData[key].LevelScores.Add(levels[key][i], scoreList[key][i]);
                packageSaveData[key].LevelStars.Add(levels[key][i], stars[key][i]);
            }
        }

        for (int i = 0; i < itemList.size; i++)
        {
            if (PowerUpsDict.ContainsKey(itemList[i]))
            {
                PowerUpsDict[itemList[i]] = qtyList[i];
            }
            else
            {
                PowerUpsDict.Add(itemList[i], qtyList[i]);
            }
        }

        for (int i = 0; i < itemLimitTags.size; i++)
        {
            if (PowerUpsLimitDict.ContainsKey(itemLimitTags[i]))
            {
                PowerUpsLimitDict[itemLimitTags[i]] = itemLimitQty[i];
            }
            else
            {
                PowerUpsLimitDict.Add(itemLimitTags[i], itemLimitQty[i]);
            }
        }

        for (int i = 0; i < otdIDs.size; i++)
        {
            if (OneTimeDeals.ContainsKey(otdIDs[i]))
            {
                OneTimeDeals[otdIDs[i]] = otdClaimed[i];
            }
            else
            {
                OneTimeDeals.Add(otdIDs[i], otdClaimed[i]);
            }
        }

        // Applies regeneration for the time since the last session once the stored lives value is
        // in place.
        UpdateLives();
    }

    /// <summary>
    /// Resets progress to one empty "Master" package with default limits and full lives; power-up
    /// stock already in PowerUpsDict and the gift history are left as they are.
    /// </summary>
    public static void ClearSaveFile()
    {
        packageSaveData.Clear();
        packageSaveData.Add("Master", new PackageSaveData());
        OneTimeDeals.Clear();
        Credits = 0;
        // Goes through the setter, which caps at the maximum and saves; the other resets below are
        // written by the final Save.
        Lives = LIFE_MAXIMUM;
        CapacityUpgrades = 0;
        SetPowerUpLimit("pu_game_hammer", PowerUps.DefaultCapacityForPowerupID("pu_game_hammer"));
        SetPowerUpLimit("pu_game_grenade", PowerUps.DefaultCapacityForPowerupID("pu_game_grenade"));
        SetPowerUpLimit("pu_game_reinforce", PowerUps.DefaultCapacityForPowerupID("pu_game_reinforce"));
        // Stored directly, so the map resets even though the CurrentMap setter is not used.
        PlayerPrefs.SetInt("currentMap", 1);
        mZombiesKilled = 0;
        mBossesKilled = 0;
        mSniperShotsUsed = 0;
        mGrenadesUsed = 0;
        mBodyguardsUsed = 0;
        Save();
    }
    
    /// <summary>
    /// Gives every existing level from 1 to upToLevel that has no score a fixed score and one star,
    /// so it counts as played; the package must already have an entry in packageSaveData.
    /// </summary>
    public static void UnlockLevels(PuzzlePackage package, int upToLevel)
    {
        for (int i = 1; i <= upToLevel; i++)
        {
            if (!packageSaveData[package.name].LevelScores.ContainsKey(i) && package.GetLevelData(i) != null)
            {
                // Per-level saves are turned off so the whole range is written by the single Save
                // at the end.
                SaveScore(package.GetLevelData(i), 1337, false);
                SaveStars(package.GetLevelData(i), 1, false);
            }
        }
        
        Save();
    }

    /// <summary>
    /// Sets fixed amounts rather than adding, each clamped to its limit, and each call saves.
    /// </summary>
    public static void RestockPowerups()
    {
        SetPowerUpInventory("pu_game_hammer", 6);
        SetPowerUpInventory("pu_game_grenade", 4);
        SetPowerUpInventory("pu_game_reinforce", 2);
        Save();
    }

    /// <summary>
    /// Flattens every dictionary into parallel arrays, where index i of a key array pairs with
    /// index i of its value array, then writes them through PlayerPrefsX and ends with one
    /// PlayerPrefs.Save.
    /// </summary>
    private static void SavePref()
    {
        BetterList<string> packages = new BetterList<string>();
        Dictionary<string, BetterList<int>> levelList = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> scoreList = new Dictionary<string, BetterList<int>>();
        Dictionary<string, BetterList<int>> starList = new Dictionary<string, BetterList<int>>();

        // Level IDs and scores come from LevelScores; stars come from LevelStars in that
        // dictionary's own enumeration order, and Load pairs them by position.
        foreach (string key in packageSaveData.Keys)
        {
            packages.Add(key);
            levelList.Add(key, new BetterList<int>());
            scoreList.Add(key, new BetterList<int>());
            starList.Add(key, new BetterList<int>());

            foreach (var score in packageSaveData[key].LevelScores)
            {
                levelList[key].Add(score.Key);
                scoreList[key].Add(score.Value);
            }
            foreach (var star in packageSaveData[key].LevelStars)
            {
                starList[key].Add(star.Value);
            }
        }

        BetterList<string> itemIdList = new BetterList<string>();
        BetterList<int> itemQtyList = new BetterList<int>();

        foreach (KeyValuePair<string, int> kvp in PowerUpsDict)
        {
            itemIdList.Add(kvp.Key);
            itemQtyList.Add(kvp.Value);
        }

        BetterList<string> itemLimitTags = new BetterList<string>();
        BetterList<int> itemLimitQty = new BetterList<int>();

        foreach (KeyValuePair<string, int> kvp in PowerUpsLimitDict)
        {
            itemLimitTags.Add(kvp.Key);
            itemLimitQty.Add(kvp.Value);
        }

        BetterList<string> otdIDs = new BetterList<string>();
        BetterList<bool> otdClaimed = new BetterList<bool>();

        foreach (KeyValuePair<string, bool> kvp in OneTimeDeals)
        {
            otdIDs.Add(kvp.Key);
            otdClaimed.Add(kvp.Value);
        }

        string[] sdPackages = new string[packages.size];
        for (int i = 0; i < packages.size; i++)
        {
            sdPackages[i] = packages[i];

            int[] levelIds = new int[levelList[packages[i]].size];
            int[] scores = new int[scoreList[packages[i]].size];
            int[] stars = new int[starList[packages[i]].size];

            for (int j = 0; j < (scoreList[packages[i]]).size; j++)
            {
                levelIds[j] = levelList[packages[i]][j];
                scores[j] = scoreList[packages[i]][j];
            }
            for (int j = 0; j < starList[packages[i]].size; j++)
            {
                stars[j] = starList[packages[i]][j];
            }

            // "Master" keeps the unprefixed keys; another package, say "Forest", uses
            // "Forest_levelIDs", "Forest_levelScores" and "Forest_levelStars".
            if (PlayerPrefsX.SetIntArray(packages[i] == "Master" ? "levelIDs" : packages[i] + "_levelIDs", levelIds)) { }

            if (PlayerPrefsX.SetIntArray(packages[i] == "Master" ? "levelScores" : packages[i] + "_levelScores", scores)) { }

            if (PlayerPrefsX.SetIntArray(packages[i] == "Master" ? "levelStars" : packages[i] + "_levelStars", stars)) { }
        }

        // The package name list is what LoadPref uses to find which prefixed arrays to read back.
        if (PlayerPrefsX.SetStringArray("savedPackages", sdPackages)) { }

        string[] puIDs = new string[itemIdList.size];
        int[] puQtys = new int[itemQtyList.size];
        string[] limitTags = new string[itemLimitTags.size];
        int[] limitQty = new int[itemLimitQty.size];
        string[] otdID = new string[otdIDs.size];
        bool[] otdClaim = new bool[otdClaimed.size];

        for (int i = 0; i < (itemIdList.size); i++)
        {
            puIDs[i] = itemIdList[i];
            puQtys[i] = itemQtyList[i];
        }

        for (int i = 0; i < itemLimitTags.size; i++)
        {
            limitTags[i] = itemLimitTags[i];
            limitQty[i] = itemLimitQty[i];
        }

        for (int i = 0; i < otdIDs.size; i++)
        {
            otdID[i] = otdIDs[i];
            otdClaim[i] = otdClaimed[i];
        }
        
        if (PlayerPrefsX.SetStringArray("itemIDs", puIDs)) { }

        if (PlayerPrefsX.SetIntArray("itemQtys", puQtys)) { }

        if (PlayerPrefsX.SetStringArray("itemLimitTags", limitTags)) { }
        
        if (PlayerPrefsX.SetIntArray("itemLimitQty", limitQty)) { }
        
        if (PlayerPrefsX.SetStringArray("otdIDs", otdID)) { }
        
        if (PlayerPrefsX.SetBoolArray("otdClaimed", otdClaim)) { }

        // Lives is written here as well as under the "playerLives" key set in UpdateLives, and
        // LoadPref reads this value back.
        PlayerPrefs.SetInt("credits", Credits);
        PlayerPrefs.SetInt("playerLives", Lives);
        PlayerPrefs.SetInt("capacityUpgrades", CapacityUpgrades);

        PlayerPrefs.SetInt("totalZombiesKilled", mZombiesKilled);
        PlayerPrefs.SetInt("totalBossesKilled", mBossesKilled);
        PlayerPrefs.SetInt("totalSniperShotsUsed", mSniperShotsUsed);
        PlayerPrefs.SetInt("totalGrenadesUsed", mGrenadesUsed);
        PlayerPrefs.SetInt("totalBodyguardsUsed", mBodyguardsUsed);
        
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads the arrays SavePref wrote into the caller's lists; scalar values are assigned straight
    /// to the static fields.
    /// </summary>
    private static void LoadPref(ref BetterList<string> packages, ref Dictionary<string, BetterList<int>> levels, ref Dictionary<string, BetterList<int>> scoreList, ref Dictionary<string, BetterList<int>> starList, ref BetterList<string> itemIdList, ref BetterList<int> itemQtyList, ref BetterList<string> itemLimitTags, ref BetterList<int> itemLimitQty, ref BetterList<string> otdIdList, ref BetterList<bool> otdClaimedList)
    {
        string[] savedPackages = PlayerPrefsX.GetStringArray("savedPackages");

        for (int i = 0; i < savedPackages.Length; i++)
        {
            packages.Add(savedPackages[i]);
        }

        // With no saved package list, as on a first launch, "Master" is assumed, and its missing
        // arrays read back as empty.
        if (packages.size == 0) { packages.Add("Master"); }

        foreach (string package in packages)
        {
            int[] levelKeys = PlayerPrefsX.GetIntArray(package == "Master" ? "levelIDs" : package + "_levelIDs");
            int[] scores = PlayerPrefsX.GetIntArray(package == "Master" ? "levelScores" : package + "_levelScores");
            int[] starCount = PlayerPrefsX.GetIntArray(package == "Master" ? "levelStars" : package + "_levelStars");

            levels.Add(package, new BetterList<int>());
            scoreList.Add(package, new BetterList<int>());
            starList.Add(package, new BetterList<int>());

            // Loops on the score count and indexes levelKeys with the same i, so the stored level
            // and score arrays are expected to have equal length.
            for (int i = 0; i < scores.Length; i++)
            {
                levels[package].Add(levelKeys[i]);
                scoreList[package].Add(scores[i]);
            }
            for (int i = 0; i < starCount.Length; i++)
            {
                starList[package].Add(starCount[i]);
            }
        }

        string[] itemIDs = PlayerPrefsX.GetStringArray("itemIDs");
        int[] itemQtys = PlayerPrefsX.GetIntArray("itemQtys");
        string[] limitTags = PlayerPrefsX.GetStringArray("itemLimitTags");
        int[] limitQtys = PlayerPrefsX.GetIntArray("itemLimitQty");
        string[] otdIDs = PlayerPrefsX.GetStringArray("otdIDs");
        bool[] otdClaimed = PlayerPrefsX.GetBoolArray("otdClaimed");

        // Each ID array is read alongside its value array by index, so the pairs written by
        // SavePref must keep matching lengths.
        for (int i = 0; i < itemIDs.Length; i++)
        {
            itemIdList.Add(itemIDs[i]);
            itemQtyList.Add(itemQtys[i]);
        }

        for (int i = 0; i < limitTags.Length; i++)
        {
            itemLimitTags.Add(limitTags[i]);
            itemLimitQty.Add(limitQtys[i]);
        }

        for (int i = 0; i < otdIDs.Length; i++)
        {
            otdIdList.Add(otdIDs[i]);
            otdClaimedList.Add(otdClaimed[i]);
        }

        // A missing key reads as 0 through PlayerPrefs.GetInt, so a fresh install starts with zero
        // credits and counters.
        Credits = PlayerPrefs.GetInt("credits");
        // Assigned to the field, not the Lives setter, because the setter would call Save while
        // the dictionaries are still empty during loading.
        mLives = PlayerPrefs.GetInt("playerLives");
        CapacityUpgrades = PlayerPrefs.GetInt("capacityUpgrades");

        mZombiesKilled = PlayerPrefs.GetInt("totalZombiesKilled");
        mBossesKilled = PlayerPrefs.GetInt("totalBossesKilled");
        mSniperShotsUsed = PlayerPrefs.GetInt("totalSniperShotsUsed");
        mGrenadesUsed = PlayerPrefs.GetInt("totalGrenadesUsed");
        mBodyguardsUsed = PlayerPrefs.GetInt("totalBodyguardsUsed");
    }

    /// <summary>
    /// Logs each level of the package as a win, in list order, sends the log, and on success pulls
    /// server progress back into the local data.
    /// </summary>
    public static void SendLocalProgress(PuzzlePackage package)
    {
        foreach (PuzzleData levelData in package.PuzzleDataList)
        {
            int score = GetScore(levelData);
            int stars = GetStars(levelData);
            
            // Stops at the first unplayed level, so levels after a gap are not sent even if they
            // have scores.
            if (score == 0) {
                break;
            }
            
            SingletonMonoBehaviour<LoggingManager>.Instance.StartPlay(levelData);
            SingletonMonoBehaviour<LoggingManager>.Instance.EndPlay(score, stars, UpdateProgressData.PlayOutcome.Won, 0, 0);
        }
        
        // Runs after the log upload; GetProgress is only requested when the upload succeeds.
        LoggingManager.SendCompleteDelegate complete = delegate(bool success) {
            if (success) {
                GetProgress();
            }
        };
        
        SingletonMonoBehaviour<LoggingManager>.Instance.SendLogData(complete);
    }

    /// <summary>
    /// Merges server progress into local data: every completed level in the response goes through
    /// SaveScore and SaveStars, so only higher values replace local ones, and each accepted value
    /// saves.
    /// </summary>
    public static void GetProgress()
    {
        WebServiceManager.RequestCallbackDelegate callback = delegate(bool success, WebServiceResponse data)
        {
            if (success)
            {
                WebServiceResponse contents = data["response"]["content"];
                foreach (WebServiceResponse entry in contents)
                {
                    // Entries that are not completed are skipped, so their scores and stars are
                    // never merged.
                    if (entry["has_completed"].BoolValue)
                    {
                        string packageName = entry["package"].StringValue;
                        PuzzlePackage package;
                        if (string.IsNullOrEmpty(packageName) || packageName == "master") {
                            package = PuzzlePackageManager.GetPackageByName("Master");
                        }
                        else {
                            package = PuzzlePackageManager.GetPackageByName(packageName);
                        }
                        // A package the server names that is not here is skipped.
                        if (package != null && package.GetLevelData(entry["level"].IntValue) != null)
                        {
                            SaveScore(package.GetLevelData(entry["level"].IntValue), entry["high_score"].IntValue);
                            SaveStars(package.GetLevelData(entry["level"].IntValue), entry["high_stars"].IntValue);
                        }
                    }
                }
            }
        };
        
        SingletonMonoBehaviour<WebServiceManager>.Instance.SendRequest("Progress", "GetProgress", new GetProgressData(), callback);
    }
    
    // PlayerPrefs
    public static int SoundMuted
    {
        get
        {
            // Read and written straight through PlayerPrefs, without Save or OnSaveDataChanged.
            return PlayerPrefs.GetInt("soundMuted");
        }
        set
        {
            PlayerPrefs.SetInt("soundMuted", value);
        }
    }
    
    public static int MusicMuted
    {
        get
        {
            return PlayerPrefs.GetInt("musicMuted");
        }
        set
        {
            PlayerPrefs.SetInt("musicMuted", value);
        }
    }
    
    /// <summary>
    /// Map number starting at 1; a missing key or any value below 1 is rewritten as 1 on read.
    /// </summary>
    public static int CurrentMap
    {
        get
        {
            if (PlayerPrefs.GetInt("currentMap") < 1) {
                PlayerPrefs.SetInt("currentMap", 1);
            }
            return PlayerPrefs.GetInt("currentMap");
        }
        set
        {
            PlayerPrefs.SetInt("currentMap", value);
        }
    }

    /// <summary>
    /// Counts wins that reach the third star goal, separately for each game version, up to
    /// WIN_COUNT_FOR_REVIEW. Example: a stored 9 becomes 10; at 10 the next win gives 11, which is
    /// not stored, so the count stays at 10.
    /// </summary>
    public static void CheckAndCountVictory(int score, int[] starGoals)
    {
        if (score >= starGoals[2])
        {
            int countVictory = PlayerPrefs.GetInt(THREE_STAR_WIN_COUNT + GameInfo.Version) + 1;
            if (countVictory <= WIN_COUNT_FOR_REVIEW)
            {
                if (Debug.isDebugBuild) { Debug.Log("ThreeStarWinCount: " + countVictory); }
                PlayerPrefs.SetInt(THREE_STAR_WIN_COUNT + GameInfo.Version, countVictory);
                PlayerPrefs.Save();
            }
        }
    }
    
    // Review popup
    public static void CheckAndAskForReview()
    {
        if (ShouldAskForReview()) {
            AskForReview();
        }
    }
    
    /// <summary>
    /// True once per version: after 10 three-star wins in the current version, until AskForReview
    /// records that version.
    /// </summary>
    public static bool ShouldAskForReview()
    {
        return PlayerPrefs.GetString(LAST_REVIEWED_VERSION) != GameInfo.Version && PlayerPrefs.GetInt(THREE_STAR_WIN_COUNT + GameInfo.Version) >= WIN_COUNT_FOR_REVIEW;
    }
    
    public static void AskForReview()
    {
        EtceteraAndroid.askForReviewNow("Review Zombie Puzzle Panic", "How do you like the game so far? Please give us a review!", false);
        
        if (Debug.isDebugBuild) { Debug.Log("LastReviewedVersion: " + GameInfo.Version); }
        // Recording the version stops further prompts until GameInfo.Version changes.
        PlayerPrefs.SetString(LAST_REVIEWED_VERSION, GameInfo.Version);
        PlayerPrefs.Save();
    }
    
    // Facebook Integration
    private static Dictionary<string, DateTime> lastGiftedDict = new Dictionary<string, DateTime>();
    /// <summary>
    /// True when a gift went to this user less than one day ago; the stored time is loaded into the
    /// cache on first lookup, and users with no stored time return false.
    /// </summary>
    public static bool HasGifted(FacebookUser user)
    {
        if (!lastGiftedDict.ContainsKey(user.Id)) {
            if (PlayerPrefs.HasKey(LEADERBOARD_GIFT_PREFIX + user.Id)) {
                lastGiftedDict.Add(user.Id, DateTime.Parse(PlayerPrefs.GetString(LEADERBOARD_GIFT_PREFIX + user.Id)));
            }
            else {
                return false;
            }
        }
        // Check if the last gift was sent within the past day
        return lastGiftedDict[user.Id].AddDays(1) > DateTime.Now;
    }
    
    /// <summary>
    /// Sends a life request to the user and records the time both in the cache and in PlayerPrefs,
    /// written with the current culture's default format that HasGifted parses.
    /// </summary>
    public static void SendGift(FacebookUser user)
    {
        SingletonMonoBehaviour<FacebookManager>.Instance.SendAppRequest(SingletonMonoBehaviour<FacebookManager>.Instance.CurrentUser.Name + " sent you a life!", new FacebookUser[]{user}, "RECEIVED_LIFE", "Your friend helped you!");
        lastGiftedDict[user.Id] = DateTime.Now;
        PlayerPrefs.SetString(LEADERBOARD_GIFT_PREFIX + user.Id, DateTime.Now.ToString());   
    }
}
