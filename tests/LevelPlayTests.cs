/*
 * Plays levels through the game's script commands and checks what the player sees and what the
 * playfield, cities and saved player data hold afterwards. Each test starts a planet with Play,
 * which clears planet 1's story dialog and moves the game FSM into its playing state. Touches are
 * sent at a city's current screen position, so they land on it at any zoom. Aim leaves the finger
 * down so the status bar hint can be read, and Drag or an explicit up ends the gesture. Take hands
 * a city to a player through ReceiveUnit, so the same pending-owner step as in play applies.
 */
using System.Globalization;
using System.IO;
using TorvaTec;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

public class LevelPlayTests : GameTest
{
    /// <summary>
    /// Shortcuts are evaluated on every use, so they follow the live game after a level is reloaded
    /// or the game restarts.
    /// </summary>
    private static Playfield Field => Game.Instance.Playfield;
    /// <summary>
    /// The first human player; tests compare owners with it by reference.
    /// </summary>
    private static PlayerData Human => Field.HumanPlayers[0];
    private static StatusBar Bar => Find<PlayingPanel>().GetComponent<StatusBar>();
    /// <summary>
    /// The game FSM's current state id, compared with the Game.STATE_ constants.
    /// </summary>
    private static int State => Game.Instance.GameFsm.GetState();

    /// <summary>
    /// Tests rely on the order the level gives its cities; city 0 is the human's home in the levels
    /// used here.
    /// </summary>
    private static City CityAt(int _index) => Field.CityList[_index];

    /// <summary>
    /// After the state change, the 2 s wait lets the level load before the test touches it; the
    /// first test checks AllNodesReady after exactly this wait.
    /// </summary>
    private void Play(int _planet)
    {
        // Planet 1's story dialog would hold the level until it is tapped away.
        StoryManager.Instance.RemoveTriggeredDialog(1);
        Run("set Game.Planet " + _planet, "state PLAYING", "wait 2");
    }

    private void Touch(string _phase, City _city)
    {
        // The city's world position is mapped through the current camera.
        Vector3 p = Camera.main.WorldToScreenPoint(_city.Position);
        // InvariantCulture keeps a dot as the decimal separator in the command text, whatever the
        // machine's locale.
        Run(string.Format(CultureInfo.InvariantCulture, "touch {0} 0 {1} {2}", _phase, p.x, p.y));
    }

    // A finger put down on _from and moved onto _to: the status bar's hint.
    private string Aim(City _from, City _to)
    {
        // No up is sent here: the caller lifts the finger, or leaves the drag open so a pinch or
        // pause can act on it.
        Touch("down", _from);
        Touch("move", _to);
        return Bar.Text.text;
    }

    private void Drag(City _from, City _to)
    {
        Aim(_from, _to);
        // Lifting on the target ends the gesture that Aim began.
        Touch("up", _to);
    }

    // A unit that brings the city below zero: it goes to _owner.
    private static void Take(City _city, PlayerData _owner)
    {
        // (count + 1) × Defense units take count + 1 off the city and leave it one below zero,
        // which hands it to _owner. For example, count 50 and Defense 1 give 51 units and leave
        // −1, which becomes 1 for the new owner. Only NewOwner changes at once; Owner follows
        // after the pending delay that the last test traces.
        _city.ReceiveUnit(_owner, (_city.Container.VirusCount + 1f) * _city.Data.Defense);
    }

    [Fact]
    public void StartLoadsThePlanetsLevelWithPlayerGearAndAis()
    {
        // Gear 1 is chosen before the level starts, so the level picks it up.
        Run("set Game.SelectedGear 1");
        Play(4);
        Assert.Equal(Game.STATE_PLAYING, State);
        Assert.Equal("DeltaPrime", Field.LevelName);
        Assert.True(Field.AllNodesReady);
        // Owner ids in city list order: one city each for ids 1 to 3 and the rest with id 0.
        // AiPlayers below counts two.
        Assert.Equal(new[] { 1, 2, 3, 0, 0, 0 }, Field.CityList.ConvertAll(_c => _c.Owner.Id));
        Assert.Same(Human, Game.Instance.Player.Data);
        Assert.Equal(1, Game.Instance.Player.CurrentGear.Id);
        // The owned count of gear 1 after the level has taken its gear; the retry test checks that
        // it stays at 2.
        Assert.Equal(2, (int) Game.Instance.Player.PersistentData.Gears[1]);
        Assert.Equal(2, Field.AiPlayers.Count);
        Assert.True(GameUI.Instance.PlayingPanel.activeSelf);
    }

    [Fact]
    public void DragConnectsReachableCitiesAndShowsEachHint()
    {
        Play(1);
        City home = CityAt(0), enemy = CityAt(1), neutral = CityAt(2);
        // Putting the finger down on an own city shows its units against its space.
        Touch("down", home);
        Assert.StartsWith("Units 50/50", Bar.Text.text);
        // A move that ends over no city, as the hint shows, gives the generic prompt.
        Run("touch move 0 700 540");
        Assert.Equal("Drag to a city to connect", Bar.Text.text);
        // The barrier stands between home and enemy.
        Assert.Equal("No line of sight to this city", Aim(home, enemy));
        // Releasing on the blocked city adds no line; the Single check below counts only the line
        // to the neutral city.
        Touch("up", enemy);
        Assert.Equal("Conquer the neutral city", Aim(home, neutral));
        Touch("up", neutral);
        // A second drag to the same target shows this hint, and releasing it adds nothing.
        Assert.Equal("Already connected to this city", Aim(home, neutral));
        Touch("up", neutral);
        Assert.Single(home.ConnectionHandler.Connections);
        Assert.True(home.ConnectionHandler.HasConnectionTo(neutral));
        // After the release the status bar's bar object is hidden again.
        Assert.False(Bar.Bar.activeSelf);

        // Take sets only a pending owner. Waiting 1 s lets the change finish, and cutting home's
        // attack line lets the next drag to the now own city count as support.
        Take(neutral, Human);
        Run("wait 1");
        home.ConnectionHandler.CutAllConnections();
        Assert.Equal("Support your city", Aim(home, neutral));
        Touch("up", neutral);
        Assert.Equal("Attack the enemy city", Aim(neutral, enemy));
        // An enemy line into the neutral city turns the same drag into a counter. The hint is read
        // again with a move while the finger is still down.
        enemy.ConnectionHandler.AddConnection(neutral);
        Touch("move", enemy);
        Assert.Equal("Counter the attack of this city", Bar.Text.text);
        Touch("up", enemy);
        // The line runs from the neutral city toward the enemy.
        Assert.True(neutral.ConnectionHandler.HasConnectionTo(enemy));
    }

    [Fact]
    public void SwipeCutsDragFromForeignCityTakesBackAndPinchDropsTheLine()
    {
        Play(2);
        City home = CityAt(0);
        // Two lines from home, 0 -> 2 and 0 -> 3, for the swipe to tell apart.
        Drag(home, CityAt(2));
        Drag(home, CityAt(3));
        // From below the line 0 -> 2 to above it, off every city.
        Run("touch down 0 730 700", "touch move 0 730 600");
        Assert.Equal("Swipe across your connections to cut them", Bar.Text.text);
        // The swipe crosses only the 0 -> 2 line, so it cuts that line and leaves 0 -> 3.
        Run("touch move 0 730 380", "touch up 0 730 380");
        Assert.Single(home.ConnectionHandler.Connections);
        Assert.True(home.ConnectionHandler.HasConnectionTo(CityAt(3)));

        // Dragging from the connected city back to home offers to cut home's line to it.
        Assert.Equal("Release to cut your connection to this city", Aim(CityAt(3), home));
        Touch("up", home);
        Assert.Empty(home.ConnectionHandler.Connections);

        // The camera height before the pinch; pinching in must bring the camera lower.
        float distance = Camera.main.transform.position.y;
        Aim(home, CityAt(2));
        // A pinch during an open drag drops the drag, so the later release adds no line.
        Run("pinch 100", "wait 0.1");
        Assert.True(Camera.main.transform.position.y < distance);
        Assert.False(CityAt(2).IsSelected());
        Touch("up", CityAt(2));
        Assert.Empty(home.ConnectionHandler.Connections);
    }

    [Fact]
    public void ConnectionsCarryUnitsThatAttackUntilTheNeutralCityIsConquered()
    {
        Play(2);
        // Without the AI, whose cards and lines would join the fight.
        Field.AiPlayers.ForEach(_ai => _ai.Destroy());
        City home = CityAt(0), neutral = CityAt(3);
        // A low count, so the human's units push the city below zero within the polling window.
        neutral.Container.VirusCount = 5f;
        Drag(home, neutral);
        // 54 world units at 3 a second.
        Run("wait 21");
        Assert.Equal(PlayerData.NEUTRAL_PLAYER_ID, neutral.Owner.Id);
        Assert.True(neutral.Container.VirusCount < 5f);
        // Polls for up to 100 × 0.1 s = 10 s for the pending owner and stops as soon as it is set.
        for (int i = 0; i < 100 && neutral.NewOwner == null; i++)
            Run("wait 0.1");
        Assert.Same(Human, neutral.NewOwner);
        // 0.6 s covers the pending delay, which the last test traces to between 0.4 and 0.6 s.
        Run("wait 0.6");
        Assert.Same(Human, neutral.Owner);
        // Further units support it, and it produces units of its own.
        float units = neutral.Container.VirusCount;
        Run("wait 5");
        // More than 5 units in 5 s.
        Assert.True(neutral.Container.VirusCount > units + 5f);
    }

    [Fact]
    public void AnIdleHumanLosesToTheAi()
    {
        Play(2);
        // The AI makes its first connection within these 10 s.
        Run("wait 10");
        Assert.NotEmpty(CityAt(1).ConnectionHandler.Connections);
        // Plays for up to 60 × 10 s = 600 s and stops as soon as the state leaves PLAYING.
        for (int i = 0; i < 60 && State == Game.STATE_PLAYING; i++)
            Run("wait 10");
        Assert.Equal(Game.STATE_LOSE, State);
        Assert.True(Field.AllHumanPlayersKilled());
    }

    [Theory]
    [InlineData("key W", true)]
    [InlineData("key L", false)]
    [InlineData("longtap2", true)]
    [InlineData("doubletap2", false)]
    public void DebugKeysAndGesturesEndTheLevelAndTheResultIsRecorded(string _command, bool _won)
    {
        // Difficulty 1 is the value a win records for planet 2 in LevelDifficulty.
        Run("set Game.Difficulty 1");
        Play(2);
        // Play's 2 s plus these 3 s put a won level's best time between 5.0 and 5.2 s.
        Run("wait 3", _command, "wait 0.1");
        PersistentPlayerData data = Game.Instance.Player.PersistentData;
        Assert.Equal(_won ? Game.STATE_WIN : Game.STATE_LOSE, State);
        Assert.True((_won ? GameUI.Instance.WinPanel : GameUI.Instance.LosePanel).activeSelf);
        Assert.Contains(2, data.LevelsPlayed);
        // A win here earns 2 stars and a loss none.
        Assert.Equal(_won ? 2 : 0, (int) data.NumStarsEarned);
        Assert.Equal(_won, data.LevelDifficulty.ContainsKey(2) && data.LevelDifficulty[2] == 1);
        Assert.Equal(_won, data.BestTimes.ContainsKey(2) && data.BestTimes[2] > 5.0 && data.BestTimes[2] < 5.2);

        // The next run loads the best time with the rest.
        Start();
        Assert.Equal(_won, Game.Instance.Player.PersistentData.BestTimes.ContainsKey(2));
    }

    [Fact]
    public void AReleaseBuildIgnoresTheDebugKeysAndGestures()
    {
        // With the debug flag off, none of the four commands below may end the level.
        Debug.isDebugBuild = false;
        try
        {
            Play(2);
            Run("key W", "longtap2", "key L", "doubletap2", "wait 0.5");
            Assert.Equal(Game.STATE_PLAYING, State);
        }
        finally
        {
            // Restored in finally, so later tests run with the debug keys on even if an assert
            // fails.
            Debug.isDebugBuild = true;
        }
    }

    [Fact]
    public void LosePanelRetriesOrGoesBackAndWinPanelGoesOn()
    {
        Run("set Game.SelectedGear 1");
        Play(2);
        // Lose panel button 1 retries the same planet, and the level reloads with its 5 cities.
        Run("key L", "wait 1", "press LosePanel 1", "wait 1");
        Assert.Equal(Game.STATE_PLAYING, State);
        Assert.Equal(5, Field.CityList.Count);
        // A retry does not use up the gear a second time.
        Assert.Equal(1, Game.Instance.SelectedGear.Id);
        Assert.Equal(2, (int) Game.Instance.Player.PersistentData.Gears[1]);
        // Button 0 goes back to planet selection, tears down the playfield and clears the selected
        // gear.
        Run("key L", "wait 1", "press LosePanel 0", "wait 1");
        Assert.Equal(Game.STATE_PLANET_SELECTION, State);
        Assert.False(Field.Initialized);
        Assert.Null(Game.Instance.SelectedGear);

        Play(3);
        // Win panel button 0 also leads to planet selection and empties the city list.
        Run("key W", "wait 6", "press WinPanel 0", "wait 1");
        Assert.Equal(Game.STATE_PLANET_SELECTION, State);
        Assert.Empty(Field.CityList);
    }

    [Fact]
    public void PauseStopsTheLevelAndThePlayingStateResumesIt()
    {
        Play(2);
        City home = CityAt(0);
        // A known count to compare against while paused.
        home.Container.VirusCount = 10f;
        // A drag left open when the pause comes.
        Aim(home, CityAt(2));
        // Pausing sets timeScale to 0, so during the 5 s wait no units are produced and the AI
        // makes no line.
        Run("call PlayingPanel.TogglePause", "wait 5");
        Assert.Equal(Game.STATE_PAUSED, State);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(CityAt(2).IsSelected());
        // The pause dropped the drag, so this release connects nothing.
        Touch("up", CityAt(2));
        Assert.Empty(Field.ConnectionList);
        Assert.Equal(10f, home.Container.VirusCount);
        Assert.Empty(CityAt(1).ConnectionHandler.Connections);

        // Back in PLAYING the same level goes on: the same city objects, time running again, and
        // at least 4 more units in 5 s.
        Run("state PLAYING", "wait 5");
        Assert.Equal(1f, Time.timeScale);
        Assert.Same(home, CityAt(0));
        Assert.True(home.Container.VirusCount >= 14f);
        // The AI thinks first after 3 s of play.
        Assert.NotEmpty(CityAt(1).ConnectionHandler.Connections);
    }

    [Fact]
    public void ContainersFollowTheFillAndNodeDisplaysFaceTheCamera()
    {
        Play(2);
        City full = CityAt(0), low = CityAt(3);
        // With 5 units the low container's Scale settles at 0.1 within 3 s, below the full city's
        // scale.
        low.Container.VirusCount = 5f;
        Run("wait 3");
        ContainerVisuals fullLook = full.GetComponentInChildren<ContainerVisuals>(), lowLook = low.GetComponentInChildren<ContainerVisuals>();
        Transform lowObject = lowLook.ContainerObject.transform, fullObject = fullLook.ContainerObject.transform;
        Assert.Equal(0.1f, lowLook.Scale, 3);
        float steady = lowObject.localScale.x, angle = lowObject.localEulerAngles.y, fullAngle = fullObject.localEulerAngles.y;
        Assert.True(steady < fullObject.localScale.x);
        float largest = 0f;
        // Samples 20 × 0.03 s = 0.6 s, longer than the half-second beat, and keeps the largest
        // scale seen.
        for (int i = 0; i < 20; i++)
        {
            Run("wait 0.03");
            largest = Mathf.Max(largest, lowObject.localScale.x);
        }
        // A beat punch every half second, and a spin while not full.
        Assert.True(largest > steady + 0.01f);
        Assert.NotEqual(angle, lowObject.localEulerAngles.y);
        Assert.Equal(fullAngle, fullObject.localEulerAngles.y);
        // The full container carries a non-black _ColorAdd, which turns black once its count drops
        // to 10.
        Assert.NotEqual(Color.black, fullLook.ContainerRenderer.material.GetColor("_ColorAdd"));
        full.Container.VirusCount = 10f;
        Run("wait 0.1");
        Assert.Equal(Color.black, fullLook.ContainerRenderer.material.GetColor("_ColorAdd"));

        Run("pinch 200", "wait 0.1");
        Transform display = low.NodeUI.transform;
        // After a zoom, the node display's forward axis points at the camera within about 2.6°,
        // since cos 2.6° ≈ 0.999.
        Assert.True(Vector3.Dot(display.forward, (Camera.main.transform.position - display.position).normalized) > 0.999f);
    }

    [Fact]
    public void AllCitiesConqueredCountsPendingOwnersAndNeutrals()
    {
        Play(2);
        PlayerData ai = CityAt(1).Owner;
        // No winner while both the human and the AI hold cities.
        Assert.Null(Field.AllCitiesConquered());
        // Take sets only a pending owner, and the winner check already counts it.
        Take(CityAt(1), Human);
        // The AI has no city left and the others are neutral.
        Assert.Same(Human, Field.AllCitiesConquered());
        // With ConquerNeutrals the neutral cities must fall too, so there is no winner yet.
        Field.ConquerNeutrals = true;
        Assert.Null(Field.AllCitiesConquered());
        Field.ConquerNeutrals = false;
        Take(CityAt(1), ai);
        Take(CityAt(4), ai);
        Take(CityAt(2), Human);
        Take(CityAt(3), Human);
        // Waits out the pending changes so that owners settle: the human holds cities 0, 2 and 3,
        // and the AI holds 1 and 4.
        Run("wait 1");
        Assert.Null(Field.AllCitiesConquered());
        // The human takes the AI's cities, the last one in the list among them.
        Take(CityAt(1), Human);
        Take(CityAt(4), Human);
        Assert.Same(Human, Field.AllCitiesConquered());
        // The win state follows within 0.3 s.
        Run("wait 0.3");
        Assert.Equal(Game.STATE_WIN, State);
    }

    [Fact]
    public void AllHumanPlayersKilledCountsPendingOwners()
    {
        Play(2);
        PlayerData ai = CityAt(1).Owner;
        Assert.False(Field.AllHumanPlayersKilled());
        // A pending AI owner on the human's only city already counts as a kill, and a pending
        // human owner undoes it.
        Take(CityAt(0), ai);
        Assert.True(Field.AllHumanPlayersKilled());
        Take(CityAt(0), Human);
        Assert.False(Field.AllHumanPlayersKilled());
    }

    [Fact]
    public void ConnectableNeedsLineOfSightPastCitiesAndActiveBarriers()
    {
        Play(1);
        var cities = Field.CityList;
        var barriers = Field.BarrierList;
        // Connectable takes the city and barrier lists directly, so line of sight can be checked
        // without a drag.
        Assert.True(NodeConnectionHandler.Connectable(cities, barriers, CityAt(0), CityAt(2)));
        Assert.False(NodeConnectionHandler.Connectable(cities, barriers, CityAt(0), CityAt(1)));
        Assert.False(NodeConnectionHandler.Connectable(cities, barriers, CityAt(2), CityAt(3)));
        // An exploded barrier no longer blocks the line between cities 0 and 1.
        barriers[0].Explode(0.1f, 0f);
        Run("wait 0.5");
        Assert.True(NodeConnectionHandler.Connectable(cities, barriers, CityAt(0), CityAt(1)));
        // A city moved onto that line blocks it just as the barrier did.
        CityAt(3).transform.position = new Vector3(0f, 0f, 4f);
        Assert.False(NodeConnectionHandler.Connectable(cities, barriers, CityAt(0), CityAt(1)));
    }

    [Fact]
    public void SavedLevelLoadsAsSavedAndItsHeaderReads()
    {
        Play(2);
        // Each kind of data the level file holds is changed away from the level's own values, so
        // the reload shows that each one was written.
        Field.LevelName = "Trip";
        Field.ConquerNeutrals = Field.Tutorial = true;
        Field.NumEnemies = 3;
        // Terrain id 2, colour id 3 and rotation 45°, read back below by TerrainId, PlanetColor,
        // TerrainColorId and TerrainRotation.
        Field.SetTerrain(2, 3, 45f);
        CityAt(0).Data.OrigAttack = 2f;
        CityAt(0).Data.CardUpgrade = GachaManager.Instance.GetCardFromPool("Bunker");
        CityAt(2).Container.VirusCount = 7f;
        Barrier barrier = Field.BarrierList[0];
        barrier.Data.ChangeTime = 4f;
        barrier.SetDynamic(true);
        Directory.CreateDirectory(Path.Combine(DataPath, "Assets/Resources/Levels"));
        // Written below DataPath at the place that the loader reads as Levels/Trip.bytes.
        Field.SaveLevel(Path.Combine(DataPath, "Assets/Resources/Levels/Trip.bytes"));
        // Resources are read below the working directory.
        string root = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(DataPath);
        try
        {
            // The static header readers look up a planet by name without loading the level.
            Assert.Equal(3, Playfield.NumLevelEnemies("Tr ip"));
            Assert.Equal(2, Playfield.TerrainId("Tr ip"));
            Assert.True(Playfield.IsSelectedPlanetTutorial("Tr ip"));
            Assert.Equal(3, Playfield.PlanetColor("Tr ip"));
            Field.Destroy();
            // The playfield is rebuilt over the whole screen before the saved file is loaded into
            // it.
            Field.Init(0, 0, Screen.width, Screen.height, 1);
            Field.LoadLevel("Levels/Trip.bytes");
        }
        finally
        {
            // Restored in finally, since later steps and tests resolve paths from the working
            // directory.
            Directory.SetCurrentDirectory(root);
        }
        Run("wait 2");
        Assert.Equal("Trip", Field.LevelName);
        Assert.True(Field.ConquerNeutrals && Field.Tutorial);
        Assert.Equal(45f, Field.TerrainRotation);
        Assert.Equal(3, Field.TerrainColorId);
        // Owners as saved: ids 1 and 2, then three cities with id 0.
        Assert.Equal(new[] { 1, 2, 0, 0, 0 }, Field.CityList.ConvertAll(_c => _c.Owner.Id));
        Assert.Equal(-49.18f, CityAt(0).Position.x, 2);
        Assert.Equal(2f, CityAt(0).Data.Attack);
        // The upgrade takes effect when the city has landed.
        Assert.Equal(75, CityAt(0).Data.Space);
        Assert.Equal(7f, CityAt(2).Container.VirusCount);
        Assert.True(Field.BarrierList[0].Data.DynamicBarrier);
        Assert.Equal(4f, Field.BarrierList[0].Data.ChangeTime);
    }

    [Fact]
    public void UnitsSupportTheirOwnerAndAttackOthersUntilTheCityChangesHands()
    {
        Play(2);
        City city = CityAt(2);
        PlayerData neutral = city.Owner, ai = CityAt(1).Owner;
        city.ConnectionHandler.AddConnection(CityAt(3));
        city.ReceiveUnit(neutral, 5f);
        Assert.Equal(51f, city.Container.VirusCount);
        city.Data.Defense = 2f;
        // Units of another player are divided by Defense: 4 / 2 = 2 off 51 leaves 49.
        city.ReceiveUnit(Human, 4f);
        Assert.Equal(49f, city.Container.VirusCount);
        city.Container.VirusCount = 2f;
        // 2 − 4 / 2 = 0, and a count of exactly zero does not change hands.
        city.ReceiveUnit(Human, 4f);
        Assert.Equal(0f, city.Container.VirusCount);
        Assert.Null(city.NewOwner);
        // 0 − 3 / 2 = −1.5 crosses zero: the count becomes 1.5, the AI becomes the pending owner
        // and the city's own lines are cut.
        city.ReceiveUnit(ai, 3f);
        Assert.Equal(1.5f, city.Container.VirusCount);
        Assert.Same(ai, city.NewOwner);
        Assert.Empty(city.ConnectionHandler.Connections);
        // While the change is pending, the conqueror's units support the city.
        city.ReceiveUnit(ai, 3f);
        Assert.Equal(2.5f, city.Container.VirusCount);
        // The change completes between 0.4 and 0.6 s later, and the count is kept.
        Run("wait 0.4");
        Assert.Same(neutral, city.Owner);
        Assert.Equal(2.5f, city.Container.VirusCount);
        Run("wait 0.2");
        Assert.Same(ai, city.Owner);
        // Once owned, the city produces again: at least 1 more unit in 1.1 s.
        Run("wait 1.1");
        Assert.True(city.Container.VirusCount >= 3.5f);
    }
}
