/*
 * Drives the main menu through script commands and checks the GarneRa FSM that the game's states
 * run on. The FSM tests build their own machine. States are added with a handler that receives
 * enter and leave events, and SetState calls the old state's leave before the new state's enter.
 * Update takes the first added transition of the current state whose condition holds. An unknown
 * state id throws and leaves the current state as it was.
 */
using System;
using System.Collections.Generic;
using GarneRa.FSM;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

public class MainMenuTests : GameTest
{
    [Fact]
    public void MainMenuStartsSettingsAndQuits()
    {
        Assert.Equal(Game.STATE_MAIN_MENU, Game.Instance.GameFsm.GetState());
        // A pinch before any level has started finds the camera too.
        Run("pinch 10");
        Run("press MainMenuPanel 0", "wait 0.5");
        Assert.Equal(Game.STATE_PLANET_SELECTION, Game.Instance.GameFsm.GetState());
        Run("state MAIN_MENU", "wait 0.5", "press MainMenuPanel 1", "wait 0.5");
        Assert.Equal(Game.STATE_SETTINGS, Game.Instance.GameFsm.GetState());
        // Answering No keeps the game running; the Yes below quits it.
        Run("state MAIN_MENU", "wait 0.5", "call MainMenuPanel.QuitGame", "call YesNoRequesterPanel.OnNo");
        Assert.False(Application.HasQuit);
        Run("call MainMenuPanel.QuitGame", "call YesNoRequesterPanel.OnYes");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void FsmLeavesTheOldStateBeforeEnteringTheNew()
    {
        var fsm = new FSM("test");
        var log = new List<string>();
        // Each handler logs its id, the event, and the FSM's current and last state at the moment
        // of the call.
        Action<int> State(int _id) => _event => log.Add(_id + (_event == FSM.ON_ENTER ? " enter" : " leave") +
                                                        " in " + fsm.GetState() + " after " + fsm.GetLastState());
        fsm.AddState(1, State(1), "One");
        fsm.AddState(2, State(2), "Two");
        fsm.SetState(1);
        fsm.SetState(2);
        // Leaving 1 happens while the current state is still 1; −1 is the last state before any
        // state was set.
        Assert.Equal(new[] { "1 enter in 1 after -1", "1 leave in 1 after -1", "2 enter in 2 after 1" }, log);
        Assert.Throws<ApplicationException>(() => fsm.SetState(3));
        Assert.Throws<ApplicationException>(() => fsm.AddTransition(3, () => true, 1));
        Assert.Equal(2, fsm.GetState());
    }

    [Fact]
    public void FsmTakesTheFirstTransitionThatHoldsOncePerUpdate()
    {
        var fsm = new FSM("test");
        bool go = false;
        for (int i = 1; i <= 3; i++)
            fsm.AddState(i, null, "State" + i);
        fsm.AddTransition(1, () => go, 2);
        // Transitions from state 1 are checked in the order they were added, so with go true the
        // first one wins.
        fsm.AddTransition(1, () => true, 3);
        fsm.AddTransition(3, () => true, 1);
        // Before SetState there is no current state, and Update changes nothing.
        fsm.Update();
        Assert.Equal(FSM.NO_STATE, fsm.GetState());
        fsm.SetState(1);
        go = true;
        fsm.Update();
        Assert.Equal(2, fsm.GetState());
        fsm.SetState(1);
        go = false;
        fsm.Update();
        // Only one transition per Update: 1 -> 3 is taken, but 3 -> 1 waits for the next Update.
        Assert.Equal(3, fsm.GetState());
    }

    [Fact]
    public void SettingsBackReturnsToTheStateThatOpenedThem()
    {
        Run("state PLANET_SELECTION", "state SETTINGS", "wait 0.5", "press SettingsPanel 0", "wait 0.5");
        Assert.Equal(Game.STATE_PLANET_SELECTION, Game.Instance.GameFsm.GetState());
        Assert.True(GameUI.Instance.PlanetSelectionPanel.activeSelf);
        Assert.False(GameUI.Instance.SettingsPanel.activeSelf);
    }
}
