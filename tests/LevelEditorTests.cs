/*
 * Tests of the level editor enter LEVEL_EDIT in the constructor and drive it with touch, tap, set
 * and call commands, then read the LevelEditor and Playfield objects. Place drags a named palette
 * item to a screen point, and Drag moves whatever lies under the finger, both in screen pixels.
 * PIXELS_PER_UNIT and ScreenX convert world distances into those pixels: screen x follows world x
 * and screen y follows world z, with the centre at the origin. The save test starts the game a
 * second time on the same data folder, so it must call EnterEditor again to refresh m_editor and
 * m_playfield.
 */
using System;
using System.IO;
using System.Linq;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

public class LevelEditorTests : GameTest
{
    // Pixels per world unit with the editor's camera 100 units above the terrain (1080 pixels high,
    // 60 degrees); the screen centre (960, 540) is the world origin.
    private const float PIXELS_PER_UNIT = 1080f / (2f * 100f * 0.57735f);

    /// <summary>
    /// Set by EnterEditor, and left pointing at the old scene after Start() until EnterEditor runs
    /// again.
    /// </summary>
    private LevelEditor m_editor;
    private Playfield m_playfield;

    public LevelEditorTests()
    {
        EnterEditor();
    }

    private void EnterEditor()
    {
        Run("state LEVEL_EDIT", "wait 0.5");
        m_editor = Find<LevelEditor>();
        m_playfield = Game.Instance.Playfield;
    }

    // Drags a palette item (Player0..Player4, Barrier) to a screen position and lets it go. A city
    // takes a second to scale in before its collider has its full size.
    private void Place(string _item, float _x, float _y)
    {
        // A refused item takes about 0.5 s to fly back, so tests that check its place wait first.
        Run("touch down 0 100 100 " + _item, $"touch move 0 {_x} {_y} {_item}", $"touch up 0 {_x} {_y}");
    }

    // Drags whatever lies under the finger from one screen position to another.
    private void Drag(float _x, float _y, float _toX, float _toY)
    {
        // Moves via the midpoint before the release, for example 600,540 → 600,670 → 600,800.
        Run($"touch down 0 {_x} {_y}", $"touch move 0 {(_x + _toX) / 2} {(_y + _toY) / 2}", $"touch move 0 {_toX} {_toY}", $"touch up 0 {_toX} {_toY}");
    }

    private static float ScreenX(float _worldX)
    {
        // Every caller keeps y at 540, the centre row, so only x needs converting: ScreenX(11) =
        // 960 + 11 × 9.35 ≈ 1062.9.
        return 960 + _worldX * PIXELS_PER_UNIT;
    }

    private Transform Palette(string _item)
    {
        return m_editor.Nodes.transform.Find(_item);
    }

    [Fact]
    public void PlacingRefusesDropsOnNodesAndOffTerrainAndCountsEnemies()
    {
        Vector3 start = Palette("Player2").localPosition, start3 = Palette("Player3").localPosition;
        Place("Player1", 600, 540);
        Place("Player2", 1320, 540);
        Place("Barrier", 960, 300);
        // Cities are listed in the order they were placed, with owner ids taken from the item
        // names; Player2 is the one enemy.
        Assert.Equal(new[] { 1, 2 }, m_playfield.CityList.Select(_c => _c.Owner.Id));
        Assert.Single(m_playfield.BarrierList);
        Assert.Equal(1, m_playfield.NumEnemies);
        // An accepted item is back in its place straight away, with no wait.
        Assert.Equal(start, Palette("Player2").localPosition);

        // A refused item flies back to its place.
        Place("Player3", 1320, 540);
        // A refused item is still flying back right after the drop and is home after 0.5 s.
        Assert.NotEqual(start3, Palette("Player3").localPosition);
        Run("wait 0.5");
        Assert.Equal(start3, Palette("Player3").localPosition);
        Place("Player3", -5000, 540);
        Assert.Equal(2, m_playfield.CityList.Count);
        Assert.Equal(1, m_playfield.NumEnemies);

        // This spot is 240 pixels (about 25.7 units) from Player2, which is enough room, so a
        // second enemy is added.
        Place("Player3", 1320, 300);
        Assert.Equal(2, m_playfield.NumEnemies);
    }

    [Fact]
    public void TapSelectsDragMovesDropOnNodePutsBackAndDeleteRemoves()
    {
        Place("Player1", 600, 540);
        Place("Player2", 1320, 540);
        City city = m_playfield.CityList[0];
        StatusBar statusBar = m_editor.GetComponent<StatusBar>();

        // Touch down alone shows the status bar with the city's units. Release hides the bar and
        // selects the city, which shows the value slider.
        Run("touch down 0 600 540");
        Assert.True(statusBar.Bar.activeSelf);
        Assert.StartsWith("Units 50/50", statusBar.Text.text);
        Run("touch up 0 600 540");
        Assert.False(statusBar.Bar.activeSelf);
        Assert.True(m_editor.ValueSlider.gameObject.activeSelf);

        // Moving from y 540 to y 800 puts the city 260 pixels along world z, about 27.8 units.
        Drag(600, 540, 600, 800);
        Assert.Equal(260 / PIXELS_PER_UNIT, city.Position.z, 1);
        // A drop onto the Player2 city is refused, and the city goes back to where the last drag
        // left it: x = (600 − 960) / 9.35 ≈ −38.5.
        Drag(600, 800, 1320, 540);
        Assert.Equal(260 / PIXELS_PER_UNIT, city.Position.z, 1);
        Assert.Equal(-360 / PIXELS_PER_UNIT, city.Position.x, 1);

        // The tap selects the Player2 city, and delete removes it. With no AI city left, there are
        // no enemies and the slider hides.
        Run("tap 1320 540", "call LevelEditor.OnDeleteNode");
        Assert.Equal(new[] { city }, m_playfield.CityList);
        Assert.Equal(0, m_playfield.NumEnemies);
        Assert.False(m_editor.ValueSlider.gameObject.activeSelf);
    }

    [Fact]
    public void EditsBarrierTerrainNameAndFlags()
    {
        Place("Player1", 600, 540);
        Run("set LevelEditor.ValueSlider.value 7");
        Assert.Equal(7, m_playfield.CityList[0].Container.VirusCount);
        Assert.Equal("7/50", m_editor.ValueSliderText.text);
        // A neutral city keeps its units when it is selected.
        Place("Player0", 1320, 540);
        Run("tap 1320 540");
        Assert.Equal(m_playfield.CityList[1].Data.Space, m_playfield.CityList[1].Container.VirusCount);

        Place("Barrier", 960, 540);
        Barrier barrier = m_playfield.BarrierList[0];
        // The change-time slider shows only once the barrier is dynamic.
        Assert.False(m_editor.ChangeTimeSlider.gameObject.activeSelf);
        Run("set LevelEditor.DynamicBarrierButton.isOn true", "set LevelEditor.StartTimeSlider.value 5", "set LevelEditor.ChangeTimeSlider.value 20");
        Assert.True(barrier.Data.DynamicBarrier);
        Assert.True(m_editor.ChangeTimeSlider.gameObject.activeSelf);
        Assert.Equal((20f, 5f), (barrier.Data.ChangeTime, barrier.Data.StartTime));
        Assert.Equal(("20 Seconds", "5 Seconds"), (m_editor.ChangeTimeSliderText.text, m_editor.StartTimeSliderText.text));
        // The barrier's progress bar uses the change time as its full value.
        Assert.Equal(20f, barrier.NodeUI.BarrierProgress.MaxValue);

        Run("call LevelEditor.OnChangeTerrainRotation", "call LevelEditor.OnChangeTerrainRotation", "call LevelEditor.OnChangeTerrainColor");
        // Each rotation step adds 10, so two steps give 20.
        Assert.Equal(20f, m_playfield.TerrainRotation);
        Assert.Equal(1, m_playfield.TerrainColorId);
        Run("call LevelEditor.OnChangeTerrain");
        // The terrain changes only on an empty level; with nodes placed, the first terrain stays.
        Assert.True(m_playfield.Terrains[0].activeSelf, "no terrain change once nodes stand on it");

        Run("call LevelEditor.OnChangeName", "set LevelEditor.InputField.text Moon Base", "call LevelEditor.OnNameChanged",
            "set LevelEditor.ConquerNeutralsButton.isOn true", "set LevelEditor.TutorialButton.isOn true",
            "set LevelEditor.TestWithBoosterButton.isOn true");
        Assert.Equal("Moon Base", m_playfield.LevelName);
        Assert.Equal("Moon Base", m_editor.LevelNameLabel.text);
        Assert.True(m_editor.ChangeNameButton.gameObject.activeSelf);
        Assert.True(m_playfield.ConquerNeutrals && m_playfield.Tutorial && m_editor.TestWithBooster);
    }

    [Fact]
    public void TerrainAndColourCycleOnAnEmptyLevel()
    {
        // On an empty level, changing the terrain moves to Terrains[1] and sets the rotation from
        // 10 back to 0.
        Run("call LevelEditor.OnChangeTerrainRotation", "call LevelEditor.OnChangeTerrain");
        Assert.True(m_playfield.Terrains[1].activeSelf);
        Assert.Equal(0f, m_playfield.TerrainRotation);
        // Two more terrain steps come back to Terrains[0], and five colour steps come back to
        // colour 0.
        Run("call LevelEditor.OnChangeTerrain", "call LevelEditor.OnChangeTerrain");
        Assert.True(m_playfield.Terrains[0].activeSelf);
        for (int i = 0; i < 5; i++)
            Run("call LevelEditor.OnChangeTerrainColor");
        Assert.Equal(0, m_playfield.TerrainColorId);
    }

    [Theory]
    [InlineData(0, 8, "OrigProdSpeed", 0.5f, "PRD:200%")]
    [InlineData(0, 0, "OrigProdSpeed", 10f, "PRD:10%")]
    [InlineData(1, 6, "OrigAttack", 1.5f, "ATK:150%")]
    [InlineData(2, 2, "OrigLineSpeed", 1.5f, "SPD:50%")]
    [InlineData(2, 2, "OrigSendSpeed", 1f, "SPD:50%")]
    [InlineData(3, 1, "OrigSpace", 12f, "STG:24%")]
    [InlineData(4, 0, "OrigDefense", 0.1f, "DEF:10%")]
    public void BaseDataSlidersMapToStatsAndLabels(int _slider, float _value, string _stat, float _expected, string _label)
    {
        Place("Player1", 600, 540);
        City city = m_playfield.CityList[0];
        // The slider index picks the stat. For example, slider 2 at 2 sets both line and send
        // speed, and both read SPD:50%.
        Run("call LevelEditor.OnBaseDataEdit", $"set LevelEditor.BaseValueSliders[{_slider}].value {_value}");
        // Reads the named NodeData field by reflection and converts it to float whatever its
        // numeric type; the compare uses three decimals.
        Assert.Equal(_expected, Convert.ToSingle(typeof(NodeData).GetField(_stat).GetValue(city.Data)), 3);
        Assert.Equal(_label, m_editor.BaseValueSliders[_slider].GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);
        // The units never exceed the storage.
        Assert.Equal(city.Data.Space, m_editor.ValueSlider.maxValue);
        Assert.True(city.Container.VirusCount <= city.Data.Space);
    }

    [Theory]
    [InlineData(new[] { "Player0", "Player1" }, 0)]
    [InlineData(new[] { "Player2", "Player2" }, 1)]
    [InlineData(new[] { "Player2", "Player3", "Player4", "Player1" }, 3)]
    public void EnemiesAreTheDistinctAiOwners(string[] _items, int _enemies)
    {
        for (int i = 0; i < _items.Length; i++)
            Place(_items[i], 500 + i * 250, 540);
        Assert.Equal(_items.Length, m_playfield.CityList.Count);
        // Player0 (neutral) and Player1 (own) add no enemy. Each distinct AI owner counts once, so
        // Player2 twice gives 1 and Player2, 3, 4 give 3.
        Assert.Equal(_enemies, m_playfield.NumEnemies);
    }

    // A node needs its radius plus the other's clear: palette items and cities 5 units, barriers 3.
    [Theory]
    [InlineData(4, false)]
    [InlineData(9, false)]
    [InlineData(11, true)]
    public void PlacingKeepsNodesApart(float _distance, bool _placed)
    {
        Place("Player2", 960, 540);
        Run("wait 1.1");
        // Two cities need 5 + 5 = 10 units, so 9 is refused and 11 (about 1062.9 pixels) is
        // placed.
        Place("Player3", ScreenX(_distance), 540);
        Assert.Equal(_placed ? 2 : 1, m_playfield.CityList.Count);
    }

    [Theory]
    [InlineData(7, false)]
    [InlineData(9, true)]
    public void DroppingKeepsNodesApart(float _distance, bool _moved)
    {
        Place("Player2", 960, 540);
        // The barrier starts 20 units from the city, and a barrier and a city need 3 + 5 = 8
        // units.
        Place("Barrier", ScreenX(20), 540);
        Run("wait 1.1");
        Barrier barrier = m_playfield.BarrierList[0];
        Drag(ScreenX(20), 540, ScreenX(_distance), 540);
        // At 7 units the drop is refused and the barrier returns to 20; at 9 units it stays where
        // it was dropped.
        Assert.Equal(_moved ? _distance : 20, barrier.Position.x, 1);
    }

    [Fact]
    public void SavesAndLoadsBackNodesValuesAndFlags()
    {
        // A unique name keeps this run's level and preview apart, since both are written under
        // Assets in the repository.
        string name = "EdTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string saved = Path.Combine(DataPath, name + ".bytes");
        string level = "Assets/Prefabs/Resources/Levels/" + name + ".bytes";
        string screenshot = "Assets/Prefabs/Resources/Screenshots/PI_" + name + ".jpg";
        try
        {
            Run("call LevelEditor.OnChangeTerrain", "call LevelEditor.OnChangeTerrainRotation", "call LevelEditor.OnChangeTerrainColor");
            Place("Player1", 600, 540);
            Run("call LevelEditor.OnBaseDataEdit", "set LevelEditor.BaseValueSliders[1].value 6", "set LevelEditor.ValueSlider.value 7",
                "call LevelEditor.OnBaseDataEdit");
            Place("Player3", 1320, 540);
            Place("Barrier", 960, 540);
            // These settings apply to the selected first barrier only; the second barrier, placed
            // afterwards, is expected to load without them.
            Run("set LevelEditor.DynamicBarrierButton.isOn true", "set LevelEditor.StartTimeSlider.value 5", "set LevelEditor.ChangeTimeSlider.value 20");
            Place("Barrier", 960, 300);
            // The level name gets a space after two letters ("Ed Test" plus eight characters),
            // while the file and the preview use the name without the space.
            Run("call LevelEditor.OnChangeName", "set LevelEditor.InputField.text " + name.Insert(2, " "), "call LevelEditor.OnNameChanged",
                "set LevelEditor.ConquerNeutralsButton.isOn true", "set LevelEditor.TutorialButton.isOn true",
                "call LevelEditor.OnSaveFileRequester", "browse " + Path.Combine(DataPath, name), "wait 0.2");
            Assert.True(File.Exists(saved));
            // The preview: blank, 256 pixels wide, spaces dropped from the name; nodes are shown again.
            byte[] jpg = File.ReadAllBytes(screenshot);
            // Finds the JPEG start-of-frame marker FF C0. In that segment, bytes 5–6 hold the
            // height and bytes 7–8 hold the width, big-endian.
            int frame = Enumerable.Range(0, jpg.Length - 1).First(_i => jpg[_i] == 0xFF && jpg[_i + 1] == 0xC0);
            // 144 × 256 keeps the shape of a 1920 × 1080 screen: 256 × 1080 / 1920 = 144.
            Assert.Equal((144, 256), (jpg[frame + 5] << 8 | jpg[frame + 6], jpg[frame + 7] << 8 | jpg[frame + 8]));
            Assert.True(m_editor.Nodes.activeSelf);

            // Loaded in a new run, where the editor's controls have their first values.
            File.Copy(saved, level);
            Start();
            EnterEditor();
            // The browsed folder does not hold the file; the test expects the level to be found by
            // its name in the levels folder.
            Run("call LevelEditor.OnOpenFileRequester", "browse /anywhere/" + name + ".bytes", "wait 1.5");

            Assert.Equal((name.Insert(2, " "), true, true, 1), (m_playfield.LevelName, m_playfield.ConquerNeutrals, m_playfield.Tutorial, m_playfield.NumEnemies));
            Assert.Equal((name.Insert(2, " "), true, true), (m_editor.LevelNameLabel.text, m_editor.ConquerNeutralsButton.isOn, m_editor.TutorialButton.isOn));
            Assert.True(m_playfield.Terrains[1].activeSelf);
            Assert.Equal((10f, 1), (m_playfield.TerrainRotation, m_playfield.TerrainColorId));
            Assert.Equal(new[] { 1, 3 }, m_playfield.CityList.Select(_c => _c.Owner.Id));
            City city = m_playfield.CityList[0];
            Assert.Equal(-360 / PIXELS_PER_UNIT, city.Position.x, 1);
            Assert.Equal((7f, 1.5f), (city.Container.VirusCount, city.Data.OrigAttack));
            Barrier barrier = m_playfield.BarrierList[0];
            Assert.Equal((true, 20f, 5f), (barrier.Data.DynamicBarrier, barrier.Data.ChangeTime, barrier.Data.StartTime));
            Assert.False(m_playfield.BarrierList[1].Data.DynamicBarrier);

            // Selecting the loaded nodes shows their values and keeps them.
            Run("tap 600 540");
            Assert.Equal("ATK:150%", m_editor.BaseValueSliders[1].GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);
            Assert.Equal((7f, 1.5f), (city.Container.VirusCount, city.Data.OrigAttack));
            Run("tap 960 540");
            Assert.Equal((20f, 5f), (m_editor.ChangeTimeSlider.value, m_editor.StartTimeSlider.value));
            Assert.Equal((true, 20f, 5f), (barrier.Data.DynamicBarrier, barrier.Data.ChangeTime, barrier.Data.StartTime));
        }
        finally
        {
            // Dispose does not clean these repository files; the saved copy in DataPath goes with
            // the data folder.
            File.Delete(level);
            File.Delete(screenshot);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TestLevelPlaysTheEditAndReturns(bool _booster)
    {
        Place("Player1", 600, 540);
        Place("Player2", 1320, 540);
        // Lower-cased because bool.ToString gives "True" or "False".
        Run($"set LevelEditor.TestWithBoosterButton.isOn {_booster.ToString().ToLowerInvariant()}", "call LevelEditor.OnTestLevel", "wait 0.5");
        Assert.Equal(Game.STATE_TEST_LEVEL, Game.Instance.GameFsm.GetState());
        Assert.True(File.Exists("Assets/Prefabs/Resources/Levels/TestLevel.bytes"));
        Assert.Equal(new[] { 1, 2 }, m_playfield.CityList.Select(_c => _c.Owner.Id));
        Assert.True(Game.Instance.IsPlaying());
        // The card list shows only when the booster option is on.
        Assert.Equal(_booster, Find<PlayingPanel>().CardsList.activeSelf);

        // A test run that ends goes back to the editor with the tested level.
        Run("key W", "wait 0.5");
        Assert.Equal(Game.STATE_LEVEL_EDIT, Game.Instance.GameFsm.GetState());
        Assert.Equal(2, m_playfield.CityList.Count);

        Run("call LevelEditor.OnBackToMainMenu", "wait 0.5");
        Assert.Equal(Game.STATE_MAIN_MENU, Game.Instance.GameFsm.GetState());
        Assert.False(m_playfield.Initialized);
    }
}
