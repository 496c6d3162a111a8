using TorvaTec;
using UnityEngine;
using Xunit;

public class MainMenuTests : GameTest
{
    [Fact]
    public void MainMenuStartsSettingsAndQuits()
    {
        Assert.Equal(Game.STATE_MAIN_MENU, Game.Instance.GameFsm.GetState());
        Run("press MainMenuPanel 0", "wait 0.5");
        Assert.Equal(Game.STATE_PLANET_SELECTION, Game.Instance.GameFsm.GetState());
        Run("state MAIN_MENU", "wait 0.5", "press MainMenuPanel 1", "wait 0.5");
        Assert.Equal(Game.STATE_SETTINGS, Game.Instance.GameFsm.GetState());
        Run("state MAIN_MENU", "wait 0.5", "call MainMenuPanel.QuitGame", "call YesNoRequesterPanel.OnNo");
        Assert.False(Application.HasQuit);
        Run("call MainMenuPanel.QuitGame", "call YesNoRequesterPanel.OnYes");
        Assert.True(Application.HasQuit);
    }
}
