/*
 * Player data is placed in chosen copies and then read back: PlayerPrefs and a file through ES2,
 * and Google Play or Game Center stores kept as files under DataPath. Saves are built in memory
 * with the tags SaveGameManager writes. The game is then started again so that its load picks
 * among the copies, and SoftCurrency shows which copy it took. Sign-in comes from a PlayerPrefs
 * flag set before Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorvaTec;
using UnityEngine;
using Xunit;

/// <summary>
/// The save system as the game joins it: SaveGameManager with PersistentPlayerData, the cloud
/// stores, the Settings screen and the test panel, over runs on one data folder.
/// </summary>
public class SaveTests : GameTest
{
    /// <summary>
    /// ES2 settings aimed at PlayerPrefs or at the file store, for reading and writing those two
    /// copies directly.
    /// </summary>
    private static readonly ES2Settings Prefs = new ES2Settings { saveLocation = ES2Settings.SaveLocation.PlayerPrefs };
    private static readonly ES2Settings Local = new ES2Settings { saveLocation = ES2Settings.SaveLocation.File };

    private static PersistentPlayerData Data => Game.Instance.Player.PersistentData;

    /// <summary>
    /// Saved at once, so the flag is already in PlayerPrefs when the next Start reads it.
    /// </summary>
    private static void SignInAtStart()
    {
        PlayerPrefs.SetInt(Game.PREFS_CONNECT_TO_GAME_SERVICES, 1);
        PlayerPrefs.Save();
    }

    private string CloudPath(string _name, bool _gameCenter = false)
    {
        // Game Center copies sit in a folder per save name, and Google Play copies in a file per
        // name.
        return _gameCenter ? Path.Combine(DataPath, "cloud", "gamecenter", _name, "save.dat") : Path.Combine(DataPath, "cloud", "googleplay", _name);
    }

    /// <summary>
    /// A tagged save as SaveGameManager writes it, with only the values a test asks for.
    /// </summary>
    private static byte[] Tagged(int _stars, int _currency, Action<ES2Writer> _more = null)
    {
        // Writes to memory only, and every copy gets the same TimeStamp 0.
        ES2Writer writer = ES2Writer.Create("test", new ES2Settings { saveLocation = ES2Settings.SaveLocation.Memory });
        writer.Write(SaveGameManager.SAVE_GAME_VERSION, "Version");
        writer.Write(0L, "TimeStamp");
        writer.Write(_stars, "NumStarsEarned");
        writer.Write(_currency, "SoftCurrency");
        // The test's own entries follow the base entries.
        _more?.Invoke(writer);
        return writer.stream.ReadAllBytes();
    }

    private void PutCloud(string _name, byte[] _bytes, bool _gameCenter = false)
    {
        // The folder is created first, since a Game Center copy sits one level deeper.
        Directory.CreateDirectory(Path.GetDirectoryName(CloudPath(_name, _gameCenter)));
        File.WriteAllBytes(CloudPath(_name, _gameCenter), _bytes);
    }

    private byte[] Copy(string _name, string _where)
    {
        // Only the Google Play path is read here; a missing copy gives null.
        if (_where == "cloud")
            return File.Exists(CloudPath(_name)) ? File.ReadAllBytes(CloudPath(_name)) : null;
        ES2Settings settings = _where == "prefs" ? Prefs : Local;
        return ES2.Exists(_name, settings) ? ES2Reader.Create(_name, settings).stream.ReadAllBytes() : null;
    }

    /// <summary>
    /// Reads SoftCurrency back from a tagged save held in memory.
    /// </summary>
    private static int Currency(byte[] _save) => ES2Reader.Create(_save, Prefs).Read<int>("SoftCurrency");

    [Fact]
    public void SettingsBackSavesEveryCopyAndTheNextRunLoadsIt()
    {
        // The very first run starts a new game.
        Assert.Equal(200, (int)Data.SoftCurrency);
        // CheatCurrency adds 50 (200 -> 250). Pressing back in Settings saves, and before any
        // sign-in it writes to prefs and the file but not the cloud.
        Run("state SETTINGS", "wait 0.3", "call SettingsPanel.CheatCurrency", "set SettingsPanel.PowerSaveToggle.isOn true", "press SettingsPanel 0", "wait 0.3");
        Assert.NotNull(Copy(SaveGameManager.SAVE_GAME_FILE, "prefs"));
        Assert.Equal(250, Currency(Copy(SaveGameManager.SAVE_GAME_FILE, "file")));
        Assert.Null(Copy(SaveGameManager.SAVE_GAME_FILE, "cloud"));

        // After signing in from the main menu, a second cheat gives 300, and the cloud now gets a
        // copy too.
        Run("call MainMenuPanel.OnGameCenterGooglePlayButton", "state SETTINGS", "wait 0.3", "call SettingsPanel.CheatCurrency", "press SettingsPanel 0", "wait 0.3");
        Assert.Equal(300, Currency(Copy(SaveGameManager.SAVE_GAME_FILE, "cloud")));

        Start();
        Assert.Equal(300, (int)Data.SoftCurrency);
        Assert.True(Data.PowerSave);
    }

    public static IEnumerable<object[]> Rules()
    {
        // Each case holds a name for the failure message, the extra entries to write, the expected
        // invalid count and a check on the loaded data.
        object[] Case(string _name, Action<ES2Writer> _write, int _invalid, Func<PersistentPlayerData, bool> _result)
            => new object[] { _name, _write, _invalid, _result };

        // 99 is not in the gear pool and gear 2 has a count of 0, so 2 of the 3 entries are
        // dropped and only gear 1 stays.
        yield return Case("gear not in the pool or not owned", _w => _w.Write(new Dictionary<int, int> { { 1, 2 }, { 99, 1 }, { 2, 0 } }, "Gears"), 2, _d => _d.Gears.Count == 1);
        // Planet 9 is unknown and difficulties 4 and −1 are out of range: 3 invalid entries, and
        // planet 1 is kept.
        yield return Case("unknown planet, difficulty out of range", _w => _w.Write(new Dictionary<int, int> { { 1, 2 }, { 9, 1 }, { 2, 4 }, { 3, -1 } }, "LevelDifficulty"), 3, _d => _d.LevelDifficulty.Count == 1);
        // Each of the two 77 entries counts on its own.
        yield return Case("rewarded gear not in the pool, each copy", _w => _w.Write(new List<int> { 1, 77, 77 }, "GearsRewarded"), 2, _d => _d.GearsRewarded.Count == 1);
        yield return Case("unknown dialog", _w => _w.Write(new HashSet<int> { 1, 500 }, "DialogsTriggered"), 1, _d => _d.DialogsTriggered.Count == 1);
        yield return Case("unknown achievement", _w => _w.Write(new HashSet<string> { AchievementManager.Instance.AchievementList[0].Id, "nope" }, "Achievements"), 1, _d => _d.Achievements.Count == 1);
        yield return Case("unknown level played", _w => _w.Write(new HashSet<int> { 1, 42 }, "LevelsPlayed"), 1, _d => _d.LevelsPlayed.Count == 1);
        yield return Case("collection that is null", _w => _w.Write((Dictionary<int, int>)null, "Gears"), 1, _d => _d.Gears.Count == 0);
        yield return Case("negative stars", _w => _w.Write(-3, "NumStarsEarned"), 1, _d => _d.NumStarsEarned == 0);
        // Capping at 15 is not counted as invalid.
        yield return Case("more stars than all planets hold: capped", _w => _w.Write(99, "NumStarsEarned"), 0, _d => _d.NumStarsEarned == 15);
        yield return Case("negative currency", _w => _w.Write(-5, "SoftCurrency"), 1, _d => _d.SoftCurrency == 0);
        yield return Case("negative finished planets", _w => _w.Write(-1, "FinishedPlanets"), 1, _d => _d.FinishedPlanets == 0);
        // The base save holds 2 stars, which is not enough for system 2; both this case and the
        // next fall back to system 1.
        yield return Case("system not unlocked by the stars", _w => _w.Write(2, "LastSelectedSystem"), 1, _d => _d.LastSelectedSystem == 1);
        yield return Case("system that does not exist", _w => _w.Write(7, "LastSelectedSystem"), 1, _d => _d.LastSelectedSystem == 1);
        // The 0 is counted as invalid, and the loaded value of 2 comes from the stars.
        yield return Case("categories below one, then set by the stars", _w => _w.Write(0, "GearCategoriesUnlocked"), 1, _d => _d.GearCategoriesUnlocked == 2);
    }

    [Theory]
    [MemberData(nameof(Rules))]
    public void ValidationCountsEachInvalidEntry(string _rule, Action<ES2Writer> _write, int _invalid, Func<PersistentPlayerData, bool> _result)
    {
        var data = new PersistentPlayerData();
        // LoadWithTags still returns true when entries are invalid; the rule name shows in any
        // failure.
        Assert.True(data.LoadWithTags(ES2Reader.Create(Tagged(2, 10, _write), Prefs)), _rule);
        Assert.Equal(_invalid, data.InvalidCount);
        Assert.True(_result(data), _rule);
    }

    [Theory]
    [InlineData(8, 3, 3)]           // the most stars wins
    [InlineData(9, 9, 9)]           // on a tie the cloud goes first
    [InlineData(4, 6, 6)]           // then prefs before the file
    public void LoadTakesTheCopyWithTheMostStars(int _cloud, int _prefs, int _file)
    {
        // Currency 1, 2 or 3 marks whether the cloud, prefs or file copy was loaded.
        PutCloud(SaveGameManager.SAVE_GAME_FILE, Tagged(_cloud, 1));
        ES2.SaveRaw(Tagged(_prefs, 2), SaveGameManager.SAVE_GAME_FILE, Prefs);
        ES2.SaveRaw(Tagged(_file, 3), SaveGameManager.SAVE_GAME_FILE, Local);
        int best = Math.Max(_cloud, Math.Max(_prefs, _file));
        // For (4, 6, 6): the best is 6, the cloud's 4 loses, and prefs holds 6 before the file, so
        // 2 is expected.
        int expected = _cloud == best ? 1 : _prefs == best ? 2 : 3;

        SignInAtStart();
        Start();
        Assert.Equal(expected, (int)Data.SoftCurrency);

        // Signed out, the cloud copy is not read.
        PlayerPrefs.SetInt(Game.PREFS_CONNECT_TO_GAME_SERVICES, 0);
        Start();
        // Only prefs and the file compete here, with prefs first on a tie.
        Assert.Equal(_prefs >= _file ? 2 : 3, (int)Data.SoftCurrency);
    }

    [Theory]
    [InlineData(8, true, 3, true, 3)]       // the best copy is invalid: the valid copy with fewer stars
    [InlineData(8, true, -1, true, 321)]    // no valid copy: the backup
    [InlineData(8, true, -1, false, 200)]   // no backup either: a new game
    [InlineData(0, false, -1, true, 321)]   // a copy without stars while a backup exists: the backup
    [InlineData(0, false, -1, false, 2)]
    public void LoadFallsBackToTheBackupOrANewGame(int _prefs, bool _invalid, int _file, bool _backup, int _currency)
    {
        // Gear 99 is outside the pool, which makes this copy invalid.
        ES2.SaveRaw(Tagged(_prefs, 2, _w => { if (_invalid) _w.Write(new Dictionary<int, int> { { 99, 1 } }, "Gears"); }), SaveGameManager.SAVE_GAME_FILE, Prefs);
        if (_file >= 0)
            ES2.SaveRaw(Tagged(_file, 3), SaveGameManager.SAVE_GAME_FILE, Local);
        if (_backup)
            ES2.SaveRaw(Tagged(2, 321), SaveGameManager.BACKUP_SAVE_GAME_FILE, Local);

        // For the (0, false, −1, true) row, the only copy is valid but has no stars, so the
        // backup's 2 stars win and 321 loads.
        Start();
        Assert.Equal(_currency, (int)Data.SoftCurrency);
    }

    [Fact]
    public void BackupIsKeptWhenItHoldsMoreStarsAndSettingsRestoresIt()
    {
        // A won level writes the backup, and a restore brings it back after the coins cheat.
        Run("set Game.Planet 2", "state PLAYING", "wait 0.2", "key W", "wait 0.3");
        int won = (int)Data.SoftCurrency;
        // The won level left a backup file in DataPath.
        Assert.True(File.Exists(Path.Combine(DataPath, SaveGameManager.BACKUP_SAVE_GAME_FILE)));
        Run("state SETTINGS", "wait 0.3", "call SettingsPanel.CheatCurrency", "call SettingsPanel.OnRestoreSaveGame", "call YesNoRequesterPanel.OnYes", "wait 0.3");
        Assert.Equal(won, (int)Data.SoftCurrency);
        Assert.Equal(0, (int)Data.LevelDifficulty[2]);

        void Backup(int _stars, int _currency)
        {
            Data.NumStarsEarned = _stars;
            Data.SoftCurrency = _currency;
            // SaveGameManager writes the backup of the current data.
            Run("call SaveGameManager.SaveBackup player", "wait 0.2");
        }

        Backup(10, 1);
        // A backup with fewer stars does not replace the kept one, so the currency stays 1.
        Backup(9, 2);
        Assert.Equal(1, Currency(Copy(SaveGameManager.BACKUP_SAVE_GAME_FILE, "prefs")));
        // A backup with equal stars does replace it.
        Backup(10, 3);
        Assert.Equal(3, Currency(Copy(SaveGameManager.BACKUP_SAVE_GAME_FILE, "file")));

        // The restore below brings back the backup's currency 3 and 10 stars over this value.
        Data.SoftCurrency = 4;
        Run("state SETTINGS", "wait 0.3", "call SettingsPanel.OnRestoreSaveGame", "call YesNoRequesterPanel.OnYes", "wait 0.3");
        Assert.Equal(3, (int)Data.SoftCurrency);
        Assert.Equal(10, (int)Data.NumStarsEarned);
    }

    /// <summary>
    /// The old untagged save, in the order PersistentPlayerData.Load reads it; version 1 has no
    /// PowerSave entry.
    /// </summary>
    private static byte[] Untagged(int _version)
    {
        ES2Writer w = ES2Writer.Create("test", new ES2Settings { saveLocation = ES2Settings.SaveLocation.Memory });
        w.Write(_version);
        w.Write(0L);
        w.Write(new Dictionary<int, double> { { 1, 42.5 } });
        w.Write(new Dictionary<int, int> { { 1, 2 }, { 4, 1 } });
        w.Write(new Dictionary<int, int> { { 0, 1 } });
        w.Write(new Dictionary<int, int> { { 1, 2 }, { 2, 1 } });
        w.Write(new List<int>());
        w.Write(new HashSet<int> { 1 });
        w.Write(new HashSet<string>());
        w.Write(new HashSet<int> { 1, 2 });
        w.Write(new Dictionary<string, int>());
        foreach (int i in new[] { 5, 5, 777, 2, 1, 5 })      // stars, stars in selection, currency, system, categories, rarity
            w.Write(i);
        w.Write(0.5f);
        w.Write(0.25f);
        foreach (bool b in new[] { true, true, false })     // intro, left handed, best quality
            w.Write(b);
        w.Write(0);
        w.Write(false);
        w.Write(1);
        w.Write(0);
        w.Write(100f);
        // Only versions after 1 end with the PowerSave flag.
        if (_version > 1)
            w.Write(true);
        return w.stream.ReadAllBytes();
    }

    [Theory]
    [InlineData(1, "file")]
    [InlineData(2, "file")]
    [InlineData(2, "cloud")]
    [InlineData(2, "gamecenter")]
    public void OldSaveIsLoadedThenSavedAnewAndDeleted(int _version, string _where)
    {
        bool gameCenter = _where == "gamecenter";
        // An old save sits either in the local file or in one of the two cloud stores.
        if (_where == "file")
            ES2.SaveRaw(Untagged(_version), SaveGameManager.OLD_SAVE_GAME_FILE, Local);
        else
            PutCloud(SaveGameManager.OLD_SAVE_GAME_FILE, Untagged(_version), gameCenter);
        SignInAtStart();
        // iPhone selects the Game Center store; Android is used for the other cases.
        Start(gameCenter ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android);

        // Values from the old layout: currency 777 and 5 stars.
        Assert.Equal(777, (int)Data.SoftCurrency);
        Assert.Equal(5, (int)Data.NumStarsEarned);
        Assert.Equal(_version > 1, (bool)Data.PowerSave);
        Assert.True(Data.LeftHanded);
        Assert.Equal(2, Data.LevelDifficulty.Count);
        // The old copy is gone from wherever it was.
        Assert.False(File.Exists(Path.Combine(DataPath, SaveGameManager.OLD_SAVE_GAME_FILE)) || File.Exists(CloudPath(SaveGameManager.OLD_SAVE_GAME_FILE, gameCenter)));
        // The data is saved again in the tagged format, to prefs and to the active cloud store.
        Assert.Equal(777, Currency(Copy(SaveGameManager.SAVE_GAME_FILE, "prefs")));
        Assert.True(File.Exists(CloudPath(SaveGameManager.SAVE_GAME_FILE, gameCenter)));
    }

    [Theory]
    [InlineData(0, "", "")]
    [InlineData(1, "nwsvg.bak", "cloud")]
    [InlineData(2, "nwsvg.bak", "prefs")]
    [InlineData(3, "nwsvg.bak", "file")]
    [InlineData(4, "nwsvg.dat", "cloud")]
    [InlineData(5, "nwsvg.dat", "prefs")]
    [InlineData(6, "nwsvg.dat", "file")]
    [InlineData(7, "nwsvg.bak", "prefs")]
    [InlineData(8, "nwsvg.bak", "cloud")]
    [InlineData(9, "nwsvg.bak", "prefs")]
    [InlineData(10, "nwsvg.bak", "file")]
    [InlineData(11, "nwsvg.dat", "cloud")]
    [InlineData(12, "nwsvg.dat", "prefs")]
    [InlineData(13, "nwsvg.dat", "file")]
    public void TestPanelButtonDeletesOrCorruptsItsCopyAndTheNextLoadRecovers(int _button, string _name, string _where)
    {
        SignInAtStart();
        Start();
        // The cheats give 10 stars, which are saved to every copy and then to a backup before the
        // next run.
        Run("state SETTINGS", "wait 0.3", "call SettingsPanel.CheatStars", "call SettingsPanel.CheatCurrency", "press SettingsPanel 0", "wait 0.3",
            "call SaveGameManager.SaveBackup player", "wait 0.3");
        Start();

        // Buttons 1 to 6 delete one copy, 7 to 13 leave a copy whose currency reads 0, and 0
        // deletes every copy and backup.
        Run("call SettingsPanel.TestSave", "call TestSaveGamePanel.PressedButton " + _button, "wait 0.3");
        if (_button == 0)
        {
            foreach (string where in new[] { "cloud", "prefs", "file" })
                Assert.Null(Copy(SaveGameManager.SAVE_GAME_FILE, where) ?? Copy(SaveGameManager.BACKUP_SAVE_GAME_FILE, where));
        }
        else if (_button < 7)
            Assert.Null(Copy(_name, _where));
        else
            Assert.Equal(0, Currency(Copy(_name, _where)));

        Start();
        // A single lost or damaged copy is recovered from the others with 10 stars; with none
        // left, a new game starts with 0.
        Assert.Equal(_button == 0 ? 0 : 10, (int)Data.NumStarsEarned);
    }

    [Fact]
    public void OnIPhoneTheGameCenterStoreSavesAndLoads()
    {
        SignInAtStart();
        Start(RuntimePlatform.IPhonePlayer);
        // On iPhone the Game Center store exists and the Google Play one does not.
        Assert.NotNull(Find<GameCenterSavedGame>());
        Assert.Null(Find<GooglePlaySavedGame>());
        Run("state SETTINGS", "wait 0.3", "call SettingsPanel.CheatCurrency", "press SettingsPanel 0", "wait 0.3");
        // Pressing back in Settings wrote the Game Center copy as well.
        Assert.Equal(250, Currency(File.ReadAllBytes(CloudPath(SaveGameManager.SAVE_GAME_FILE, true))));

        // Only the cloud copy is left for the next run.
        ES2.Delete(SaveGameManager.SAVE_GAME_FILE, Prefs);
        ES2.Delete(SaveGameManager.SAVE_GAME_FILE, Local);
        Start(RuntimePlatform.IPhonePlayer);
        Assert.Equal(250, (int)Data.SoftCurrency);

        // Two copies of the backup are a conflict, which leaves the save's own data alone.
        ES2.Delete(SaveGameManager.SAVE_GAME_FILE, Prefs);
        ES2.Delete(SaveGameManager.SAVE_GAME_FILE, Local);
        PutCloud(SaveGameManager.BACKUP_SAVE_GAME_FILE, Tagged(9, 321), true);
        File.WriteAllBytes(CloudPath(SaveGameManager.BACKUP_SAVE_GAME_FILE, true) + "2", Tagged(9, 321));
        Start(RuntimePlatform.IPhonePlayer);
        Assert.Equal(250, (int)Data.SoftCurrency);
    }
}
