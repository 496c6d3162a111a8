/*
 * Holds a player's progress and settings in ObscuredTypes from the anti-cheat library, and moves
 * them to and from ES2 save data. ResetSaveGame fills every collection and scalar with starting
 * values. The constructor calls it, and so does each load method when reading throws. Load reads
 * values by position, LoadWithTags reads them by tag with a default for each missing tag, and
 * SaveWithTags writes them by tag. Each of these copies between obscured and plain collections and
 * passes the data through the private Validate helpers. Those helpers drop or clamp values that
 * don't match the game databases and count every correction in InvalidCount.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using TorvaTec.Story;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Keeps no reference to the manager singletons and looks each one up through its Instance on
	/// every call, so those singletons must exist whenever the gear, dialog or validation methods
	/// run.
	/// </summary>
	public class PersistentPlayerData
	{
		#region Constructors

		/// <summary>
		/// ResetSaveGame adds starter gears through AddGear, which checks
		/// GachaManager.Instance.GearPool, so construction needs the gacha manager to be available.
		/// </summary>
		public PersistentPlayerData()
		{
			ResetSaveGame();
		}

		#endregion

		#region Hashs

		/// <summary>
		/// Best completion time per level id; SetBestTime keeps the smallest value it sees.
		/// </summary>
		public Dictionary<int, ObscuredDouble> BestTimes { get; private set; }
		/// <summary>
		/// Draw count per gacha type. An entry disappears once its count drops to zero or below,
		/// and loading always leaves this empty because ValidateGachaDraws clears what was read.
		/// </summary>
		public Dictionary<int, ObscuredInt> GachaDraws { get; private set; }
		/// <summary>
		/// Owned count per gear id. AddGear creates entries only for ids in the gear pool and never
		/// increments an entry that holds -1.
		/// </summary>
		public Dictionary<int, ObscuredInt> Gears { get; private set; }
		/// <summary>
		/// Chosen difficulty per planet key; validation keeps values from 0 up to that planet's
		/// Difficulties, inclusive.
		/// </summary>
		public Dictionary<int, ObscuredInt> LevelDifficulty { get; private set; }
		/// <summary>
		/// Accumulated value per quest id; AddQuestCompletion sums repeated additions instead of
		/// replacing them.
		/// </summary>
		public Dictionary<string, ObscuredInt> QuestCompletion { get; private set; } 
		/// <summary>
		/// A list rather than a set, so the same gear id may appear several times and
		/// RemoveGearsRewarded takes out one occurrence per call.
		/// </summary>
		public List<ObscuredInt> GearsRewarded { get; private set; }
		public HashSet<ObscuredInt> DialogsTriggered { get; private set; }
		public HashSet<ObscuredString> Achievements { get; private set; }
		public HashSet<ObscuredInt> LevelsPlayed { get; private set; }

		#endregion

		#region Properties

		public ObscuredInt NumStarsEarned { get; set; }
		public ObscuredInt NumStarsInPlanetSelection { get; set; }
		public ObscuredInt SoftCurrency { get; set; }
		public ObscuredInt LastSelectedSystem { get; set; }
		public ObscuredInt GearCategoriesUnlocked { get; set; }
		public ObscuredInt GearRarityUnlocked { get; set; }
		public ObscuredBool IntroWatched { get; set; }
		public ObscuredBool LeftHanded { get; set; }
		public ObscuredBool BestQuality { get; set; }
		public ObscuredInt PointsForPaidMode { get; set; }
		public ObscuredBool DeveloperTransmisson { get; set; }
		public ObscuredInt FinishedPlanets { get; set; }
		public ObscuredInt FinishedPrimePlanets { get; set; }
		public ObscuredFloat PlayTime { get; set; }
		public ObscuredBool PowerSave { get; set; }
		/// <summary>
		/// Number of corrections made by the validators during the most recent load or save call;
		/// each of those calls resets it to zero first.
		/// </summary>
		public int InvalidCount { get; set; }
		/// <summary>
		/// Volumes read by the load methods; saving writes the live volumes from AudioSystem rather
		/// than these.
		/// </summary>
		public float TempMusicVolume { get; set; }
		public float TempSfxVolume { get; set; }
		/// <summary>
		/// Play time read from the save; SaveWithTags adds Time.time to it to refresh PlayTime.
		/// </summary>
		public float LastPlayTime { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Replaces every collection with a new empty instance rather than clearing it, so
		/// references taken earlier from the getters keep their old contents.
		/// </summary>
		public void ResetSaveGame()
		{
			Gears = new Dictionary<int, ObscuredInt>();
			BestTimes = new Dictionary<int, ObscuredDouble>();
			GachaDraws = new Dictionary<int, ObscuredInt>();
			LevelDifficulty = new Dictionary<int, ObscuredInt>();
			GearsRewarded = new List<ObscuredInt>();
			DialogsTriggered = new HashSet<ObscuredInt>();
			Achievements = new HashSet<ObscuredString>();
			LevelsPlayed = new HashSet<ObscuredInt>();
			QuestCompletion = new Dictionary<string, ObscuredInt>();
			LastSelectedSystem = 1;
			SoftCurrency = 200;
			NumStarsEarned = 0;
			NumStarsInPlanetSelection = 0;
			GearCategoriesUnlocked = 1;
			GearRarityUnlocked = 5;
			IntroWatched = false;
			LeftHanded = false;
			BestQuality = true;
			PointsForPaidMode = 0;
			DeveloperTransmisson = false;
			TempMusicVolume = 1;
			TempSfxVolume = 1;
			FinishedPlanets = 0;
			FinishedPrimePlanets = 0;
			LastPlayTime = 0;
			PlayTime = 0;
			PowerSave = false;

			// Add some Gears for standard players
			AddGear(1, 3);
			AddGear(2, 2);
			AddGear(3, 1);
		}

		/// <summary>
		/// Returns true when the time is stored, either because the level had no entry or because
		/// the new time is lower. With 12.5 stored, 11.0 replaces it and returns true, while 12.5
		/// or 13.0 leaves it unchanged and returns false.
		/// </summary>
		public bool SetBestTime(int _level, double _time)
		{
			// First add it to the hash if it's not there yet
			if (!BestTimes.ContainsKey(_level))
			{
				BestTimes.Add(_level, _time);

				return true;
			}

			// Then set the value
			if (BestTimes[_level] > _time)
			{
				BestTimes[_level] = _time;

				return true;
			}

			return false;
		}

		/// <summary>
		/// The set check prevents duplicates, but the story manager is told to drop the dialog on
		/// every call, even when the id was already recorded.
		/// </summary>
		public void AddDialogTriggered(int _id)
		{
			if (!DialogsTriggered.Contains(_id))
				DialogsTriggered.Add(_id);

			StoryManager.Instance.RemoveTriggeredDialog(_id);
		}

		/// <summary>
		/// Ids are stored as given; only ValidateAchievements, run during load and save, checks
		/// them against the achievement list.
		/// </summary>
		public void AddAchivementTriggered(string _id)
		{
			if (!Achievements.Contains(_id))
				Achievements.Add(_id);
		}

		/// <summary>
		/// Adds to an existing total rather than replacing it: adding 2 and then 3 for the same id
		/// leaves 5. Negative values lower the total.
		/// </summary>
		public void AddQuestCompletion(string _id, int _value)
		{
			if (!QuestCompletion.ContainsKey(_id))
			{
				QuestCompletion.Add(_id, _value);
			}
			else
			{
				QuestCompletion[_id] += _value;
			}
		}

		/// <summary>
		/// Does nothing for an unknown id.
		/// </summary>
		public void RemoveQuestCompletion(string _id)
		{
			if (QuestCompletion.ContainsKey(_id))
			{
				QuestCompletion.Remove(_id);
			}
		}

		/// <summary>
		/// Adds the ObscuredInt count to the current total, creating the entry on first use.
		/// </summary>
		public void AddGachaDraws(int _type, ObscuredInt _num)
		{
			if (GachaDraws.ContainsKey(_type))
				GachaDraws[_type] += _num;
			else
				GachaDraws.Add(_type, _num);
		}

		/// <summary>
		/// Throws when the type has no entry or its count is already zero or below. After the
		/// subtraction, an entry at zero or below is removed, so with 1 draw left, removing 1
		/// deletes the key and a later call throws the missing-type exception.
		/// </summary>
		public void RemoveGachaDraws(int _type, int _num)
		{
			if (GachaDraws.ContainsKey(_type))
			{
				if (GachaDraws[_type] <= 0)
					throw new ApplicationException("Player does not own this gacha type anymore!");

				GachaDraws[_type] -= _num;

				if (GachaDraws[_type] <= 0)
					GachaDraws.Remove(_type);
			}
			else
			{
				throw new ApplicationException("Cannot remove a gacha type which does not exist!");
			}
		}

		public void RemoveAllGachaDraws()
		{
			GachaDraws.Clear();
		}

		/// <summary>
		/// Overwrites or adds the planet's difficulty. It then increments FinishedPlanets, plus
		/// FinishedPrimePlanets for prime planets, on every call with _finished set, whether or not
		/// the planet was recorded before.
		/// </summary>
		public void SetDifficultyForPlanet(int _planet, int _difficulty, bool _finished, bool _prime)
		{
			if (LevelDifficulty.ContainsKey(_planet))
			{
				LevelDifficulty[_planet] = _difficulty;
			}
			else
			{
				LevelDifficulty.Add(_planet, _difficulty);
			}

			if (_finished)
				FinishedPlanets++;

			if (_finished && _prime)
				FinishedPrimePlanets++;
		}

		/// <summary>
		/// Ids missing from the gear pool are ignored without error.
		/// </summary>
		public void AddGear(int _id, int _count)
		{
			if (Gears.ContainsKey(_id))
			{
				// Add the count to the Gear type
				if (Gears[_id] != -1)
					Gears[_id] += _count;
			}
			else if (GachaManager.Instance.GearPool.ContainsKey(_id))
			{
				// If doesn't exist make a new one with the count for this type
				Gears.Add(_id, _count);
			}
		}

		/// <summary>
		/// Accepts any id; invalid ones are filtered out only during load and save, by
		/// ValidateGearsRewarded.
		/// </summary>
		public void AddGearsRewarded(int _id)
		{
			GearsRewarded.Add(_id);
		}

		/// <summary>
		/// Returns false when the id is not in the list; with duplicates, only the first is
		/// removed.
		/// </summary>
		public bool RemoveGearsRewarded(int _id)
		{
			return GearsRewarded.Remove(_id);
		}

		public void ClearGearsRewarded()
		{
			GearsRewarded.Clear();
		}

		/// <summary>
		/// Removes exactly one gear: a count of 1 deletes the entry and a higher count goes down by
		/// one. A missing id or a count of 0 throws ApplicationException.
		/// </summary>
		public void RemoveGear(int _id)
		{
			if (Gears.ContainsKey(_id))
			{
				if (Gears[_id] == 0)
				{
					throw new ApplicationException("Player does not own this gear anymore!");
				}

				if (Gears[_id] == 1)
				{
					Gears.Remove(_id);
				}
				else
				{
					Gears[_id] -= 1;
				}
			}
			else
			{
				throw new ApplicationException("Wants to remove a gear which does not exist");
			}
		}

		public void AddPlayedLevel(int _id)
		{
			if (!LevelsPlayed.Contains(_id))
				LevelsPlayed.Add(_id);
		}

		/// <summary>
		/// Returns the pool data of the first owned gear, in dictionary enumeration order, whose
		/// category and rarity both match, or null when none does. Owned counts are not checked,
		/// and ids absent from the pool are skipped.
		/// </summary>
		public GearData FindGear(int _category, int _rarity)
		{
			foreach (var g in Gears)
			{
				if (!GachaManager.Instance.GearPool.ContainsKey(g.Key))
					continue;

				var gd = GachaManager.Instance.GearPool[g.Key];

				if (gd.Category == _category && gd.Rarity == _rarity)
				{
					return gd;
				}
			}

			return null;
		}

		/// <summary>
		/// Reads an untagged save, so the reader must supply values in exactly this order: the nine
		/// collections, then the scalars. The collections are refilled only after all nine reads
		/// succeed; if any read or validation throws, ResetSaveGame restores the starting state and
		/// the method returns false.
		/// </summary>
		public bool Load(ES2Reader _reader)
		{
			// Counts corrections from this load only.
			InvalidCount = 0;

			BestTimes.Clear();
			Gears.Clear();
			GachaDraws.Clear();
			LevelDifficulty.Clear();
			GearsRewarded.Clear();
			DialogsTriggered.Clear();
			Achievements.Clear();
			LevelsPlayed.Clear();
			QuestCompletion.Clear();

			try
			{
				var bt = _reader.ReadDictionary<int, double>();
				var g = ValidateGears(_reader.ReadDictionary<int, int>());
				// The stored gacha data is still read, which advances the reader past it, but it
				// is then discarded.
				var gac = ValidateGachaDraws(_reader.ReadDictionary<int, int>());
				var ld = ValidateLevelDifficulty(_reader.ReadDictionary<int, int>());
				var gr = ValidateGearsRewarded(_reader.ReadList<int>());
				var dt = ValidateDialogsTriggered(_reader.ReadHashSet<int>());
				var ach = ValidateAchievements(_reader.ReadHashSet<string>());
				var lp = ValidateLevelsPlayed(_reader.ReadHashSet<int>());
				var qc = ValidateQuestCompletion(_reader.ReadDictionary<string, int>());

				// Plain values convert implicitly to their obscured counterparts as they are
				// added.
				foreach (var i in bt)
					BestTimes.Add(i.Key, i.Value);

				foreach (var i in g)
					Gears.Add(i.Key, i.Value);

				foreach (var i in gac)
					GachaDraws.Add(i.Key, i.Value);

				foreach (var i in ld)
					LevelDifficulty.Add(i.Key, i.Value);

				foreach (var i in gr)
					GearsRewarded.Add(i);

				foreach (var i in dt)
					DialogsTriggered.Add(i);

				foreach (var i in ach)
					Achievements.Add(i);

				foreach (var i in lp)
					LevelsPlayed.Add(i);

				foreach (var i in qc)
					QuestCompletion.Add(i.Key, i.Value);

				// NumStarsEarned must be set before LastSelectedSystem and GearCategoriesUnlocked
				// below, because both of those validators compare against it.
				NumStarsEarned = ValidateStars(_reader.Read<int>());
				NumStarsInPlanetSelection = ValidateStars(_reader.Read<int>());
				SoftCurrency = ValidateBelowZero(_reader.Read<int>());
				LastSelectedSystem = ValidateLastSelectedSystem(_reader.Read<int>());
				GearCategoriesUnlocked = ValidateGearCategoriesUnlocked(_reader.Read<int>());
				GearRarityUnlocked = _reader.Read<int>();
				TempMusicVolume = _reader.Read<float>();
				TempSfxVolume = _reader.Read<float>();
				IntroWatched = _reader.Read<bool>();
				LeftHanded = _reader.Read<bool>();
				BestQuality = _reader.Read<bool>();
				PointsForPaidMode = ValidateBelowZero(_reader.Read<int>());
				DeveloperTransmisson = _reader.Read<bool>();
				FinishedPlanets = ValidateBelowZero(_reader.Read<int>());
				FinishedPrimePlanets = ValidateBelowZero(_reader.Read<int>());
				LastPlayTime = _reader.Read<float>();

				// Version 1 saves store no PowerSave value, so it is read only for later versions.
				if (SaveGameManager.Instance.Version > 1)
					PowerSave = _reader.Read<bool>();
				else
				{
					PowerSave = false; // If loading from savegame version 1 set the PowerSave to false
				}

				return true;
			}
			catch (Exception e)
			{
				// Replaces the partly filled collections, so a failed load ends in the starting
				// state rather than a mix of read and default data.
				ResetSaveGame();

				Debug.LogError(e.Message);

				return false;
			}
		}

		/// <summary>
		/// Copies the obscured collections into plain ones, validates the copies and writes each
		/// value under its tag. Validation changes only the copies, so entries dropped from the
		/// file stay in memory. If writing throws, the method logs the error, returns false and
		/// leaves PlayTime unrefreshed.
		/// </summary>
		public bool SaveWithTags(ES2Writer _writer)
		{
			InvalidCount = 0;

			var hBestTimes = new Dictionary<int, double>();
			var hGears = new Dictionary<int, int>();
			var hDifficulty = new Dictionary<int, int>();
			var hGearsRewarded = new List<int>();
			var hDialogsTriggered = new HashSet<int>();
			var hAchievements = new HashSet<string>();
			var hLevelsPlayed = new HashSet<int>();
			var hQuestCompletion = new Dictionary<string, int>();

			// Obscured values convert implicitly to plain int, double and string here.
			foreach (var i in BestTimes)
				hBestTimes.Add(i.Key, i.Value);

			foreach (var i in Gears)
				hGears.Add(i.Key, i.Value);

			foreach (var i in LevelDifficulty)
				hDifficulty.Add(i.Key, i.Value);

			foreach (var i in GearsRewarded)
				hGearsRewarded.Add(i);

			foreach (var i in DialogsTriggered)
				hDialogsTriggered.Add(i);

			foreach (var i in Achievements)
				hAchievements.Add(i);

			foreach (var i in LevelsPlayed)
				hLevelsPlayed.Add(i);

			foreach (var i in QuestCompletion)
				hQuestCompletion.Add(i.Key, i.Value);

			try
			{
				_writer.Write(ValidateBestTimes(hBestTimes), "BestTimes");
				_writer.Write(ValidateGears(hGears), "Gears");
				_writer.Write(ValidateLevelDifficulty(hDifficulty), "LevelDifficulty");
				_writer.Write(ValidateGearsRewarded(hGearsRewarded), "GearsRewarded");
				_writer.Write(ValidateDialogsTriggered(hDialogsTriggered), "DialogsTriggered");
				_writer.Write(ValidateAchievements(hAchievements), "Achievements");
				_writer.Write(ValidateLevelsPlayed(hLevelsPlayed), "LevelsPlayed");
				_writer.Write(ValidateQuestCompletion(hQuestCompletion), "QuestCompletion");
				// The written star count is clamped, but the system and category validators below
				// read the live NumStarsEarned property, not the clamped value.
				_writer.Write(ValidateStars(NumStarsEarned), "NumStarsEarned");
				_writer.Write(ValidateStars(NumStarsInPlanetSelection), "NumStarsInPlanetSelection");
				_writer.Write(ValidateBelowZero(SoftCurrency), "SoftCurrency");
				_writer.Write(ValidateLastSelectedSystem(LastSelectedSystem), "LastSelectedSystem");
				_writer.Write(ValidateGearCategoriesUnlocked(GearCategoriesUnlocked), "GearCategoriesUnlocked");
				_writer.Write(ValidateBelowZero(PointsForPaidMode), "PointsForPaidMode");
				_writer.Write(ValidateBelowZero(FinishedPlanets), "FinishedPlanets");
				_writer.Write(ValidateBelowZero(FinishedPrimePlanets), "FinishedPrimePlanets");
				// Written before the refresh below, so the stored PlayTime is whatever the
				// previous save computed, or its starting value of 0 if no save has run since a
				// reset.
				_writer.Write(ValidateBelowZero(PlayTime), "PlayTime");
				_writer.Write((bool) IntroWatched, "IntroWatched");
				_writer.Write((bool) LeftHanded, "LeftHanded");
				_writer.Write((bool) BestQuality, "BestQuality");
				_writer.Write((bool) DeveloperTransmisson, "DeveloperTransmission");
				_writer.Write((bool) PowerSave, "PowerSave");

				// Volumes come from the live audio system rather than from TempMusicVolume and
				// TempSfxVolume.
				_writer.Write(AudioSystem.Instance.GetMusicVolume(), "MusicVolume");
				_writer.Write(AudioSystem.Instance.GetSfxVolume(), "SfxVolume");

				// Time.time counts seconds since the game started, so with LastPlayTime 3600 and
				// Time.time 120, PlayTime becomes 3720, which the next save writes.
				PlayTime = LastPlayTime + Time.time;

				return true;
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);

				return false;
			}
		}

		/// <summary>
		/// Reads a tagged save, falling back to a default for each missing tag so that saves
		/// lacking newer tags still load. Scalars are set before the collections are refilled, and
		/// on success the frame rate is set from PowerSave. Any exception resets to the starting
		/// state and returns false.
		/// </summary>
		public bool LoadWithTags(ES2Reader _reader)
		{
			InvalidCount = 0;

			BestTimes.Clear();
			Gears.Clear();
			GachaDraws.Clear();
			LevelDifficulty.Clear();
			GearsRewarded.Clear();
			DialogsTriggered.Clear();
			Achievements.Clear();
			LevelsPlayed.Clear();
			QuestCompletion.Clear();

			try
			{
				var hBestTimes = _reader.TagExists("BestTimes") ? ValidateBestTimes(_reader.ReadDictionary<int, double>("BestTimes")) : new Dictionary<int, double>();
				var hGears = _reader.TagExists("Gears") ? ValidateGears(_reader.ReadDictionary<int, int>("Gears")) : new Dictionary<int, int>();
				var hDifficulty = _reader.TagExists("LevelDifficulty") ? ValidateLevelDifficulty(_reader.ReadDictionary<int, int>("LevelDifficulty")) : new Dictionary<int, int>();
				var hGearsRewarded = _reader.TagExists("GearsRewarded") ? ValidateGearsRewarded(_reader.ReadList<int>("GearsRewarded")) : new List<int>();
				var hDialogsTriggered = _reader.TagExists("DialogsTriggered") ? ValidateDialogsTriggered(_reader.ReadHashSet<int>("DialogsTriggered")) : new HashSet<int>();
				var hAchievements = _reader.TagExists("Achievements") ? ValidateAchievements(_reader.ReadHashSet<string>("Achievements")) : new HashSet<string>();
				var hLevelsPlayed = _reader.TagExists("LevelsPlayed") ? ValidateLevelsPlayed(_reader.ReadHashSet<int>("LevelsPlayed")) : new HashSet<int>();
				var hQuestCompletion = _reader.TagExists("QuestCompletion") ? ValidateQuestCompletion(_reader.ReadDictionary<string, int>("QuestCompletion")) : new Dictionary<string, int>();

				// Read first among the scalars, because the LastSelectedSystem and
				// GearCategoriesUnlocked validators below compare against it.
				NumStarsEarned = _reader.TagExists("NumStarsEarned") ? ValidateStars(_reader.Read<int>("NumStarsEarned")) : 0;
				NumStarsInPlanetSelection = _reader.TagExists("NumStarsInPlanetSelection") ? ValidateStars(_reader.Read<int>("NumStarsInPlanetSelection")) : 0;
				// A missing tag gives 0 here, unlike the 200 that ResetSaveGame starts with.
				SoftCurrency = _reader.TagExists("SoftCurrency") ? ValidateBelowZero(_reader.Read<int>("SoftCurrency")) : 0;
				LastSelectedSystem = _reader.TagExists("LastSelectedSystem") ? ValidateLastSelectedSystem(_reader.Read<int>("LastSelectedSystem")) : 1;
				GearCategoriesUnlocked = _reader.TagExists("GearCategoriesUnlocked") ? ValidateGearCategoriesUnlocked(_reader.Read<int>("GearCategoriesUnlocked")) : 1;
				TempMusicVolume = _reader.TagExists("MusicVolume") ? _reader.Read<float>("MusicVolume") : 1f;
				TempSfxVolume = _reader.TagExists("SfxVolume") ? _reader.Read<float>("SfxVolume") : 1f;
				PointsForPaidMode = _reader.TagExists("PointsForPaidMode") ? ValidateBelowZero(_reader.Read<int>("PointsForPaidMode")) : 0;
				FinishedPlanets = _reader.TagExists("FinishedPlanets") ? ValidateBelowZero(_reader.Read<int>("FinishedPlanets")) : 0;
				FinishedPrimePlanets = _reader.TagExists("FinishedPrimePlanets") ? ValidateBelowZero(_reader.Read<int>("FinishedPrimePlanets")) : 0;
				// The stored PlayTime becomes LastPlayTime, the base to which the next save adds
				// Time.time.
				LastPlayTime = _reader.TagExists("PlayTime") ? _reader.Read<float>("PlayTime") : 0f;
				// The && and || forms read a value only when its tag exists. A missing tag gives
				// false here, while IntroWatched and BestQuality below default to true.
				DeveloperTransmisson = _reader.TagExists("DeveloperTransmission") && _reader.Read<bool>("DeveloperTransmission");
				PowerSave = _reader.TagExists("PowerSave") && _reader.Read<bool>("PowerSave");
				LeftHanded = _reader.TagExists("LeftHanded") && _reader.Read<bool>("LeftHanded");
				IntroWatched = !_reader.TagExists("IntroWatched") || _reader.Read<bool>("IntroWatched"); // If none exists in there savegame then we should say they already watched the tags as otherwise we will get issues when reading savegame before it was implemented.
				BestQuality = !_reader.TagExists("BestQuality") || _reader.Read<bool>("BestQuality");

				foreach (var i in hBestTimes)
					BestTimes.Add(i.Key, i.Value);

				foreach (var i in hGears)
					Gears.Add(i.Key, i.Value);

				foreach (var i in hDifficulty)
					LevelDifficulty.Add(i.Key, i.Value);

				foreach (var i in hGearsRewarded)
					GearsRewarded.Add(i);

				foreach (var i in hDialogsTriggered)
					DialogsTriggered.Add(i);

				foreach (var i in hAchievements)
					Achievements.Add(i);

				foreach (var i in hLevelsPlayed)
					LevelsPlayed.Add(i);

				foreach (var i in hQuestCompletion)
					QuestCompletion.Add(i.Key, i.Value);

				// Set this again, as we have loaded it now
				Application.targetFrameRate = PowerSave ? UI.SettingsPanel.MOBILE_FRAMERATE_BATTERY_SAVE : UI.SettingsPanel.MOBILE_FRAMERATE_NOBATTERY_SAVE;
				return true;
			}
			catch (Exception e)
			{
				// The frame rate is left unchanged on this path.
				ResetSaveGame();

				Debug.LogError(e.Message);

				return false;
			}
		}

		/// <summary>
		/// Injects out-of-range collection entries and scalar values, passes everything through the
		/// same validators as SaveWithTags and writes the result by tag. The scalar changes are
		/// made on the live properties and persist after the call. BestTimes, IntroWatched,
		/// DeveloperTransmission and MusicVolume are not written, so LoadWithTags falls back to
		/// their defaults.
		/// </summary>
		public bool SaveWithTagsCorrupted(ES2Writer _writer, bool _corruptStars)
		{
			InvalidCount = 0;

			var hGears = new Dictionary<int, int>();
			var hDifficulty = new Dictionary<int, int>();
			var hGearsRewarded = new List<int>();
			var hDialogsTriggered = new HashSet<int>();
			var hAchievements = new HashSet<string>();
			var hLevelsPlayed = new HashSet<int>();
			var hQuestCompletion = new Dictionary<string, int>();

			foreach (var i in Gears)
				hGears.Add(i.Key, i.Value);

			foreach (var i in LevelDifficulty)
				hDifficulty.Add(i.Key, i.Value);

			foreach (var i in GearsRewarded)
				hGearsRewarded.Add(i);

			foreach (var i in DialogsTriggered)
				hDialogsTriggered.Add(i);

			foreach (var i in Achievements)
				hAchievements.Add(i);

			foreach (var i in LevelsPlayed)
				hLevelsPlayed.Add(i);

			foreach (var i in QuestCompletion)
				hQuestCompletion.Add(i.Key, i.Value);

			// Create invalid entries
			hGears.Add(10, -1);
			// ValidateGears drops both gear entries because their counts are not above zero; the
			// other added ids survive only if the matching pool or database contains them.
			hGears.Add(20, -99);
			hGearsRewarded.Add(9999);
			hGearsRewarded.Add(9911399);
			hDifficulty.Add(2345234, 342345);
			hDialogsTriggered.Add(2345235);
			hAchievements.Add("asdfjasdlkfjasdfkl");
			hLevelsPlayed.Add(124123453);
			// Traced through validation, SoftCurrency, FinishedPrimePlanets, PointsForPaidMode and
			// NumStarsInPlanetSelection are all written as 0. FinishedPlanets 12352 passes
			// unchanged because ValidateBelowZero sets no upper bound.
			NumStarsInPlanetSelection = -2342345;
			SoftCurrency = -12345;
			// 15 is written only if a system with Id 15 exists and needs no more stars than
			// NumStarsEarned, otherwise 1 is written. 235 is replaced whenever some category's
			// star requirement is met.
			LastSelectedSystem = 15;
			GearCategoriesUnlocked = 235;
			FinishedPlanets = 12352;
			FinishedPrimePlanets = -12345;
			PointsForPaidMode = -123;

			// With -20 stars, ValidateStars writes 0, but the system and category validators still
			// compare against -20.
			if (_corruptStars)
				NumStarsEarned = -20;

			try
			{
				_writer.Write(ValidateGears(hGears), "Gears");
				_writer.Write(ValidateLevelDifficulty(hDifficulty), "LevelDifficulty");
				_writer.Write(ValidateGearsRewarded(hGearsRewarded), "GearsRewarded");
				_writer.Write(ValidateDialogsTriggered(hDialogsTriggered), "DialogsTriggered");
				_writer.Write(ValidateAchievements(hAchievements), "Achievements");
				_writer.Write(ValidateLevelsPlayed(hLevelsPlayed), "LevelsPlayed");
				_writer.Write(ValidateQuestCompletion(hQuestCompletion), "QuestCompletion");
				_writer.Write(ValidateStars(NumStarsEarned), "NumStarsEarned");
				_writer.Write(ValidateStars(NumStarsInPlanetSelection), "NumStarsInPlanetSelection");
				_writer.Write(ValidateBelowZero(SoftCurrency), "SoftCurrency");
				_writer.Write(ValidateLastSelectedSystem(LastSelectedSystem), "LastSelectedSystem");
				_writer.Write(ValidateGearCategoriesUnlocked(GearCategoriesUnlocked), "GearCategoriesUnlocked");
				_writer.Write(ValidateBelowZero(PointsForPaidMode), "PointsForPaidMode");
				_writer.Write(ValidateBelowZero(FinishedPlanets), "FinishedPlanets");
				_writer.Write(ValidateBelowZero(FinishedPrimePlanets), "FinishedPrimePlanets");
				_writer.Write(ValidateBelowZero(PlayTime), "PlayTime");
				_writer.Write((bool) LeftHanded, "LeftHanded");
				_writer.Write((bool) BestQuality, "BestQuality");
				_writer.Write((bool) PowerSave, "PowerSave");

				_writer.Write(AudioSystem.Instance.GetSfxVolume(), "SfxVolume");

				PlayTime = LastPlayTime + Time.time;

				return true;
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);

				return false;
			}
		}

		/// <summary>
		/// Caps stars at the total number of difficulties across all planets and raises negatives
		/// to 0. With three planets of 3 difficulties each, the cap is 9, so 12 becomes 9 and -2
		/// becomes 0; only the negative case counts as a correction.
		/// </summary>
		private int ValidateStars(int _stars)
		{
			var psd = Game.Instance.GetComponent<PlanetSystemDatabase>();

			var total = 0;

			foreach (var sys in psd.PlanetDatabase)
				total += sys.Value.Difficulties;

			_stars = ValidateBelowZero(_stars);

			return _stars > total ? total : _stars;
		}

		/// <summary>
		/// Values below 0 become 0 and count as one correction; there is no upper bound.
		/// </summary>
		private int ValidateBelowZero(int _value)
		{
			if (_value < 0)
				InvalidCount++;

			return _value < 0 ? 0 : _value;
		}

		/// <summary>
		/// Float overload, used for PlayTime.
		/// </summary>
		private float ValidateBelowZero(float _value)
		{
			if (_value < 0)
				InvalidCount++;

			return _value < 0 ? 0 : _value;
		}

		/// <summary>
		/// Values below 1 become 1 and count as one correction.
		/// </summary>
		private int ValidateBelowOne(int _value)
		{
			if (_value < 1)
				InvalidCount++;

			return _value < 1 ? 1 : _value;
		}

		/// <summary>
		/// Raises the value to at least 1, then matches it against each system's Id field rather
		/// than its dictionary key. A match is kept only when its Stars requirement is at most
		/// NumStarsEarned. Otherwise, and also when no system matches, the method returns 1 and
		/// counts another correction: Id 3 needing 20 stars with 15 earned yields 1.
		/// </summary>
		private int ValidateLastSelectedSystem(int _system)
		{
			_system = ValidateBelowOne(_system);

			var psd = Game.Instance.GetComponent<PlanetSystemDatabase>();

			foreach (var sys in psd.SystemDatabase)
			{
				// Look for *ID* not Key
				if (sys.Value.Id == _system)
				{
					if (sys.Value.Stars <= NumStarsEarned)
						return _system;

					InvalidCount++;
					return 1;
				}
			}

			InvalidCount++;
			return 1;
		}

		/// <summary>
		/// After raising the input to at least 1, every category whose Stars requirement
		/// NumStarsEarned meets overwrites the result with its key plus one, so the last such
		/// category in enumeration order wins. With keys 0, 1 and 2 needing 0, 10 and 30 stars and
		/// 12 earned, the result is 2. If no category qualifies, the input passes through with only
		/// the lower bound applied.
		/// </summary>
		private int ValidateGearCategoriesUnlocked(int _categories)
		{
			_categories = ValidateBelowOne(_categories);

			var gcat = GachaManager.Instance.GearCategories;
			foreach (var kvp in gcat)
			{
				if (NumStarsEarned >= kvp.Value.Stars)
				{
					_categories = kvp.Key + 1;
				}
			}

			return _categories;
		}

		/// <summary>
		/// Only replaces a null dictionary; the times themselves are not checked.
		/// </summary>
		private Dictionary<int, double> ValidateBestTimes(Dictionary<int, double> _bestTimes)
		{
			_bestTimes = Validate(_bestTimes);

			return _bestTimes;
		}

		/// <summary>
		/// Invalid keys are gathered first and removed afterwards, because removing from a
		/// dictionary while enumerating it throws. Each removal counts one correction.
		/// </summary>
		private Dictionary<int, int> ValidateGears(Dictionary<int, int> _gear)
		{
			_gear = Validate(_gear);

			var removedGears = new List<int>();

			foreach (var g in _gear)
			{
				// Gear not found in pool 
				if (!GachaManager.Instance.GearPool.ContainsKey(g.Key))
				{
					removedGears.Add(g.Key);
				}
					// Gear count is less than 1 , game does not allow negative gears
				else if (g.Value <= 0)
				{
					removedGears.Add(g.Key);
				}
			}

			// Remove invalid gears
			foreach (var g in removedGears)
			{
				_gear.Remove(g);
				InvalidCount++;
			}

			return _gear;
		}

		/// <summary>
		/// Always returns an empty dictionary, so no stored gacha draws survive a load. A null
		/// input counts as a correction; emptied data does not.
		/// </summary>
		private Dictionary<int, int> ValidateGachaDraws(Dictionary<int, int> _draws)
		{
			_draws = Validate(_draws);

			// Empty it
			_draws.Clear();

			return _draws;
		}

		/// <summary>
		/// Keeps a difficulty only for known planet keys and only within 0 to that planet's
		/// Difficulties, inclusive: with 3 difficulties, 3 stays and 4 is dropped.
		/// </summary>
		private Dictionary<int, int> ValidateLevelDifficulty(Dictionary<int, int> _difficulty)
		{
			_difficulty = Validate(_difficulty);

			var psd = Game.Instance.GetComponent<PlanetSystemDatabase>();

			var removedLevels = new List<int>();

			foreach (var d in _difficulty)
			{
				// Planet not found in pool 
				if (!psd.PlanetDatabase.ContainsKey(d.Key))
				{
					removedLevels.Add(d.Key);
				}
					// Difficulty is out of range
				else if (d.Value < 0 || d.Value > psd.PlanetDatabase[d.Key].Difficulties)
				{
					removedLevels.Add(d.Key);
				}
			}

			// Remove invalid levels
			foreach (var l in removedLevels)
			{
				_difficulty.Remove(l);
				InvalidCount++;
			}

			return _difficulty;
		}

		/// <summary>
		/// An invalid id that appears twice is also collected twice, and List.Remove deletes one
		/// occurrence per call, so every copy goes and each counts as a correction.
		/// </summary>
		private List<int> ValidateGearsRewarded(List<int> _gearsRewarded)
		{
			_gearsRewarded = Validate(_gearsRewarded);

			var removedGear = new List<int>();

			foreach (var g in _gearsRewarded)
			{
				// Gear not found in pool 
				if (!GachaManager.Instance.GearPool.ContainsKey(g))
				{
					removedGear.Add(g);
				}
			}

			// Remove invalid gears
			foreach (var g in removedGear)
			{
				_gearsRewarded.Remove(g);
				InvalidCount++;
			}

			return _gearsRewarded;
		}

		/// <summary>
		/// Keeps only the ids found in the story manager's dialog pool.
		/// </summary>
		private HashSet<int> ValidateDialogsTriggered(HashSet<int> _dialogsTriggered)
		{
			_dialogsTriggered = Validate(_dialogsTriggered);

			var removedDialog = new List<int>();

			foreach (var d in _dialogsTriggered)
			{
				if (!StoryManager.Instance.DialogPool.ContainsKey(d))
				{
					removedDialog.Add(d);
				}
			}

			// Remove invalid dialogs
			foreach (var d in removedDialog)
			{
				_dialogsTriggered.Remove(d);
				InvalidCount++;
			}

			return _dialogsTriggered;
		}

		/// <summary>
		/// Looks up each id by scanning the whole achievement list and comparing with each
		/// achievement's Id, so the cost grows with both the set size and the list size.
		/// </summary>
		private HashSet<string> ValidateAchievements(HashSet<string> _achievements)
		{
			_achievements = Validate(_achievements);

			var removedAch = new List<string>();

			foreach (var a in _achievements)
			{
				var found = false;

				// Check if achievement really exists
				foreach (var ach in AchievementManager.Instance.AchievementList)
				{
					if (a == ach.Id)
					{
						found = true;
					}
				}

				if (!found)
				{
					removedAch.Add(a);
				}
			}

			// Remove invalid achievements 
			foreach (var a in removedAch)
			{
				_achievements.Remove(a);
				InvalidCount++;
			}

			return _achievements;
		}

		/// <summary>
		/// Level ids are checked against the planet database keys, the same keys LevelDifficulty
		/// uses.
		/// </summary>
		private HashSet<int> ValidateLevelsPlayed(HashSet<int> _levelsPlayed)
		{
			_levelsPlayed = Validate(_levelsPlayed);

			var psd = Game.Instance.GetComponent<PlanetSystemDatabase>();

			var removedLevels = new List<int>();

			foreach (var l in _levelsPlayed)
			{
				// Planet not found in pool 
				if (!psd.PlanetDatabase.ContainsKey(l))
				{
					removedLevels.Add(l);
				}
			}

			// Remove invalid levels 
			foreach (var l in removedLevels)
			{
				_levelsPlayed.Remove(l);
				InvalidCount++;
			}

			return _levelsPlayed;
		}

		/// <summary>
		/// Only replaces null; quest ids and values are not checked.
		/// </summary>
		private Dictionary<string, int> ValidateQuestCompletion (Dictionary<string, int> _questCompletion)
		{
			_questCompletion = Validate(_questCompletion);

			return _questCompletion;
		}

		/// <summary>
		/// Null guard shared by all the collection validators: a null collection becomes a new
		/// empty one and counts one correction, so callers can always enumerate the result.
		/// </summary>
		private T Validate<T>(T _param) where T : new()
		{
			if (_param == null)
			{
				InvalidCount++;
				return new T();
			}

			return _param;
		}

		#endregion
	}
}
