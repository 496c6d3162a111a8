using System;
using System.Collections.Generic;
using TMPro;
using TorvaTec;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

public class StoryTests : GameTest
{
    // The lines of Data/Dialogs.json's dialog 1 on planet 1: left speaks, right shows up silent, right speaks.
    private const string FIRST_LINE = "We have landed. Drag a line from our city to the next one to send our units.";
    private const string LAST_LINE = "This planet is ours. Turn back while you can.";

    private static DialogPanel Panel => GameUI.Instance.DialogPanel.GetComponent<DialogPanel>();
    private static PersistentPlayerData Data => Game.Instance.Player.PersistentData;
    private static bool Triggered(int _id) => Data.DialogsTriggered.Contains(_id);

    // The part of the text that TextMesh Pro shows.
    private static string Shown(TMP_Text _text) => _text.text.Substring(0, Math.Min(_text.text.Length, _text.maxVisibleCharacters));

    private static bool OnStage(GameObject _go) => _go.activeInHierarchy;

    // A dialog with commander 0 left and 1 right; a line "<text" is said left, ">text" right.
    private static void AddDialog(int _id, int _planet, params string[] _lines)
    {
        var lines = new List<DialogData.DialogLine>();
        foreach (string line in _lines)
            lines.Add(new DialogData.DialogLine { Commander1 = 0, Commander2 = 1, SideLeft = line[0] == '<', Text = line.Substring(1) });
        StoryManager.Instance.DialogPool[_id] = new DialogData { Id = _id, Planet = _planet, DialogLines = lines };
        StoryManager.Instance.RemoveSavedTriggeredDialogs();
    }

    [Fact]
    public void PendingDialogPlaysAtLevelStartAndIsRecorded()
    {
        Run("set Game.Planet 1", "state PLAYING", "wait 0.4");
        Assert.True(GameUI.Instance.DialogPanel.activeSelf);
        Assert.False(OnStage(Panel.Commanders[0]));
        Run("wait 0.2");
        Assert.True(OnStage(Panel.Commanders[0]) && OnStage(Panel.Commanders[1]));

        // While the dialog is open the level waits (not even the debug win key ends it) and the camera zooms.
        float height = Camera.main.transform.position.y;
        Run("key W", "pinch 100", "wait 1.5");
        Assert.False(Game.Instance.IsPlaying());
        Assert.Equal(Playfield.GAMESTATUS_PLAYING, Game.Instance.Playfield.GameStatus);
        Assert.Equal(height - 100 * Find<GameCamera>().PinchSpeed, Camera.main.transform.position.y, 3);

        // The speaker's box types its text; a tap shows it all, the next goes on.
        Assert.StartsWith(Shown(Panel.TextFieldLeft), FIRST_LINE);
        Assert.NotEqual(FIRST_LINE, Shown(Panel.TextFieldLeft));
        Run("tap 960 540", "wait 0.2");
        Assert.Equal(FIRST_LINE, Shown(Panel.TextFieldLeft));
        Run("tap 960 540", "tap 960 540", "wait 6");
        Assert.Equal(LAST_LINE, Shown(Panel.TextFieldRight));
        Assert.False(Triggered(1));

        // After the last line a tap closes the panel, and its callback records the dialog.
        Run("tap 960 540", "wait 0.6");
        Assert.False(GameUI.Instance.DialogPanel.activeSelf);
        Assert.True(Triggered(1));
        Assert.True(Game.Instance.IsPlaying());
    }

    [Fact]
    public void TapsBeforeTheTextAreDroppedAndATapDuringTypingShowsItAll()
    {
        // A tap in the first half second and one while the box slides in change nothing.
        Run("set Game.Planet 1", "state PLAYING", "tap 960 540", "wait 0.5");
        Assert.True(OnStage(Panel.Commanders[0]));
        Run("wait 0.6", "tap 960 540");
        Assert.True(OnStage(Panel.TextBoxLeft));
        Assert.Equal("", Shown(Panel.TextFieldLeft));

        Run("wait 1");
        Assert.NotEqual("", Shown(Panel.TextFieldLeft));
        Assert.NotEqual(FIRST_LINE, Shown(Panel.TextFieldLeft));
        Run("tap 960 540", "wait 0.5");
        // The whole text, on the same line: the box still shows it.
        Assert.Equal(FIRST_LINE, Shown(Panel.TextFieldLeft));
        Assert.True(OnStage(Panel.TextBoxLeft));
        Run("tap 960 540", "wait 0.5");
        Assert.False(OnStage(Panel.TextBoxLeft));
    }

    [Fact]
    public void EmptyLineShowsOnlyTheCommanders()
    {
        // The empty line follows a right speaker; the tap after it ends the dialog.
        AddDialog(90, 3, ">Hold.", "<");
        Run("set Game.Planet 3", "state PLAYING", "wait 2.5");
        Assert.Equal("Hold.", Shown(Panel.TextFieldRight));

        Run("tap 960 540", "wait 0.5");
        Assert.False(OnStage(Panel.TextBoxLeft) || OnStage(Panel.TextBoxRight));
        Assert.True(OnStage(Panel.Commanders[0]) && OnStage(Panel.Commanders[1]));
        Assert.True(Panel.DialogActive);

        Run("tap 960 540", "wait 0.6");
        Assert.False(GameUI.Instance.DialogPanel.activeSelf);
        Assert.True(Triggered(90));
    }

    [Fact]
    public void CommanderTakingASideReplacesTheOneShownThere()
    {
        AddDialog(90, 3, "<Hold.", "<Go.");
        StoryManager.Instance.DialogPool[90].DialogLines[1].Commander1 = 2;
        Run("set Game.Planet 3", "state PLAYING", "wait 2.5", "tap 960 540", "wait 1");
        Assert.False(OnStage(Panel.Commanders[0]));
        Assert.True(OnStage(Panel.Commanders[2]) && OnStage(Panel.Commanders[1]));
    }

    [Fact]
    public void EmptyDialogIsRecordedAndTheNextOnePlays()
    {
        // DialogPanel.Init never calls back for an empty dialog; it must not hold the planet's next one.
        AddDialog(90, 2);
        AddDialog(91, 2, "<Next.");
        Run("set Game.Planet 2", "state PLAYING", "wait 0.1");
        Assert.True(Triggered(90));
        Assert.False(Triggered(91));
        Assert.True(GameUI.Instance.DialogPanel.activeSelf && Panel.DialogActive);
    }

    [Fact]
    public void TriggeredDialogDoesNotPlayAfterASaveAndANewStart()
    {
        Data.AddDialogTriggered(1);
        SaveGameManager.Instance.Save(Data);
        Start();
        Assert.True(Triggered(1));

        Run("set Game.Planet 1", "state PLAYING", "wait 1");
        Assert.False(GameUI.Instance.DialogPanel.activeSelf);
        Assert.True(Game.Instance.IsPlaying());
    }

    [Fact]
    public void DialogCutOffByLeavingTheLevelStartsOverOneLineATap()
    {
        Run("set Game.Planet 1", "state PLAYING", "wait 2", "state MAIN_MENU", "wait 0.5");
        Assert.False(GameUI.Instance.DialogPanel.activeSelf);
        Assert.False(Triggered(1));

        Run("state PLAYING", "wait 0.4");
        Assert.False(OnStage(Panel.Commanders[0]) || OnStage(Panel.TextBoxLeft));
        Run("wait 1.6", "tap 960 540", "wait 0.2");
        Assert.Equal(FIRST_LINE, Shown(Panel.TextFieldLeft));
        // One tap, one line: the empty line, not the one after it.
        Run("tap 960 540", "wait 0.5");
        Assert.False(OnStage(Panel.TextBoxLeft) || OnStage(Panel.TextBoxRight));
    }
}
