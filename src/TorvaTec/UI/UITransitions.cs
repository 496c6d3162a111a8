/*
 * Plays the enter and leave animations of menu panels when a state machine raises an event for a
 * panel's CanvasGroup. TransitionUI picks a handler by the name of the CanvasGroup's GameObject.
 * Each handler fetches ElementMoveTransition components from the inspector-assigned objects and,
 * for some panels, from a descendant tagged bottomNavigation that FindBottomNavigation finds.
 * FSM.ON_ENTER moves elements in, while FSM.ON_LEAVE plays a shared sound and moves them out; any
 * other event value does nothing. Components are looked up on every call, so nothing is cached
 * between events.
 */
using TorvaTec.UI;
using GarneRa;
using GarneRa.FSM;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using DG.Tweening;

/// <summary>
/// Desc:
/// This class servers as a component that 
/// transitions panels based when an event
/// happens.
/// </summary>

namespace TorvaTec.UI
{
    public class UITransitions : MonoBehaviour
    {
        #region INSPECTOR VARIABLES

        /// <summary>
        /// UI elements to be transitioned
        /// </summary>
        public GameObject   MainMenuPanelHeader;
        public GameObject   MainMenuButtonBar;
        public GameObject   PlanetSelectionScrollList;
        public GameObject   PlanetSelectionButtonBar;
        public GameObject   LevelSucceedHeader;
        public GameObject   CurrencyCounter;

        public GameObject   SettingsHeader;
        public GameObject   SettingsPanel;
        public GameObject   LevelFailedHeader;
        public GameObject   ShopPanel;
        public GameObject   ShopBar;
        
        public Camera       UICamera;
        /// <summary>
        /// Shaken as a whole when the level-succeeded panel enters.
        /// </summary>
        public GameObject   UIRoot;
        
        #endregion

        #region UNITY CALLBACKS

        #endregion

        #region PUBLIC/PROTECTED METHODS

        /// <summary>
        /// FSM Event function, used to denote what
        /// UI Element we are going to transition.
        /// </summary>
        /// <param name="_event">ID associated with the event</param>
        /// <param name="_canvasGroup">CanvasGroup of the panel</param>
        public void TransitionUI(int _event, CanvasGroup _canvasGroup)
        {
            // Dispatch is by exact, case-sensitive GameObject name, so renaming a panel in the
            // scene stops its animations, and an unmatched name falls through with no effect. The
            // level-succeeded case matches the name exactly as spelled here.
            switch(_canvasGroup.name)
            {
            case "MainMenuPanel":       
                TransitionMainMenu(_event, _canvasGroup);           
                break;

            case "PlanetSelectionPanel":
                TransitionPlanetSelection(_event, _canvasGroup);
                break;

            case "LevelSuceededPanel":
                TransitionLevelSucceed(_event, _canvasGroup);
                break;

            case "SettingsPanel":
                TransitionSettingsMenu(_event, _canvasGroup);
                break;

            case "LevelFailedPanel":
                TransitionLevelFailed(_event, _canvasGroup);
                break;

            case "ShopPanel":
                TransitionShop(_event, _canvasGroup);
                break;
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Returns the first Transform in depth-first order whose tag is bottomNavigation, or null
        /// if none matches.
        /// </summary>
        private Transform FindBottomNavigation(CanvasGroup _canvasGroup)
        {
            // GetComponentsInChildren includes the panel's own Transform and, called with no
            // argument, skips inactive objects, so a hidden navigation bar is not found.
            Transform[] allChildren = _canvasGroup.transform.GetComponentsInChildren<Transform>();

            foreach(var child in allChildren)
            {
                if(child.tag == "bottomNavigation")
                {
                    return child;
                }
            }

            return null;
        }
        

        /// <summary>
        /// Main Menu Transition In and Out
        /// </summary>
        /// <param name="_event">ID associated with the event</param>
        /// <param name="_canvasGroup">CanvasGroup of the panel</param>
        private void TransitionMainMenu(int _event, CanvasGroup _canvasGroup)
        {
            ElementMoveTransition mainMenuHeader        = MainMenuPanelHeader.GetComponent<ElementMoveTransition>();
            // The lookup result is dereferenced at once, so the main menu panel needs an active
            // descendant with that tag. This lookup runs before the header check below.
            ElementMoveTransition bottomNavigation      = FindBottomNavigation(_canvasGroup).GetComponent<ElementMoveTransition>();
            ElementMoveTransition mainMenuButtonBar     = MainMenuButtonBar.GetComponent<ElementMoveTransition>();
            // This offset goes only to the bottom navigation's entering transition; on leave the
            // navigation is not moved, unlike in the other panels that use it.
            Vector3 offset = new Vector3(-15f, -17f, 0f);

            // A header without ElementMoveTransition makes both enter and leave do nothing, though
            // the lookups above have already run.
            if(mainMenuHeader == null)
                return;

            if(_event == FSM.ON_ENTER)
            {
                mainMenuHeader.Transition(TransitionType.TRANSITION_IN, TransitionDirection.TOP, 2f, Ease.OutCubic, 0f);
                bottomNavigation.Transition(TransitionType.TRANSITION_IN, TransitionDirection.BOTTOM, 2f, Ease.OutCubic, 0f, offset);
                // The button bar comes from the left and differs from the header and navigation
                // only in its fifth argument, 0.35 against 0.
                mainMenuButtonBar.Transition(TransitionType.TRANSITION_IN, TransitionDirection.LEFT, 2f, Ease.OutCubic, 0.35f);
            }
            else if(_event == FSM.ON_LEAVE)
            {
                // Every handler plays this same sound on leave and none on enter.
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");
              
                mainMenuHeader.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 1f, Ease.OutCubic, 0f);
                // The button bar leaves with the same 2 value it entered with, while the header
                // leaves with 1 after entering with 2.
                mainMenuButtonBar.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.LEFT, 2f, Ease.OutCubic, 0f);
            }
        }

        /// <summary>
        /// Planet Selection Transition In and Out
        /// </summary>
        /// <param name="_event">ID associated with the event</param>
        /// <param name="_canvasGroup">CanvasGroup of the panel</param>
        private void TransitionPlanetSelection(int _event, CanvasGroup _canvasGroup)
        {
            ElementMoveTransition counterTransition                 = CurrencyCounter.GetComponent<ElementMoveTransition>();

            ElementMoveTransition shopBar                    = ShopBar.GetComponent<ElementMoveTransition>();
            ElementMoveTransition planetSelectionScrollList         = PlanetSelectionScrollList.GetComponent<ElementMoveTransition>();
            
            ElementMoveTransition planetSelectionButtonBar          = PlanetSelectionButtonBar.GetComponent<ElementMoveTransition>();            


            // Null Checking
            if(counterTransition == null || planetSelectionScrollList == null)
                return;
            
            // Reaching here requires the counter and scroll list components; the shop bar and
            // button bar are called as returned from GetComponent.
            if(_event == FSM.ON_ENTER)
            {
				counterTransition.Transition(TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 1.5f, Ease.OutCubic);
                
				planetSelectionScrollList.Transition(TransitionType.TRANSITION_IN, TransitionDirection.TOP, 1.5f, Ease.OutCubic);

                shopBar.Transition(TransitionType.TRANSITION_IN, TransitionDirection.LEFT, 1.5f, Ease.OutCubic);


                // Only the button bar takes a 2 value and a fifth argument of 0.25; the other
                // three share 1.5 with no fifth argument.
                planetSelectionButtonBar.Transition(TransitionType.TRANSITION_IN, TransitionDirection.LEFT, 2f, Ease.OutCubic, 0.25f);
            }

            else if(_event == FSM.ON_LEAVE)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");

				// The counter entered from the right but leaves toward the top, so each branch
				// sets its directions independently.
				counterTransition.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 1f, Ease.OutCubic);

				planetSelectionScrollList.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 1f, Ease.OutCubic);

                shopBar.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.LEFT, 1f, Ease.OutCubic);





                planetSelectionButtonBar.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.LEFT, 2f, Ease.OutCubic);
            }
        }

        /// <summary>
        /// Level Succeed Transition In and Out
        /// </summary>
        /// <param name="_event">ID associated with the event</param>
        /// <param name="_canvasGroup">CanvasGroup of the panel</param>
        private void TransitionLevelSucceed(int _event, CanvasGroup _canvasGroup)
        {
            // No component here is null-checked, and FindBottomNavigation must find a tagged
            // descendant of this panel for either event.
            ElementMoveTransition littleDoorHanger  = LevelSucceedHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation  = FindBottomNavigation(_canvasGroup).GetComponent<ElementMoveTransition>();
            // The same offset is passed when the navigation enters from the right and when it
            // leaves toward the bottom.
            Vector3 offset = new Vector3(-22f, -186f, 0f);

            if(_event == FSM.ON_ENTER)
            {
                littleDoorHanger.Transition(TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.5f, Ease.InCirc);
                bottomNavigation.Transition(TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.75f, Ease.InCirc, 1f, offset);

                // DOTween shakes UIRoot's position for 1 second with strength 25, vibrato 25,
                // randomness 90 and no snapping. SetDelay(0.5) starts it half a second after the
                // call, the same 0.5 value given to the header's entry. A new shake is created on
                // each enter.
                UIRoot.transform.DOShakePosition(1f, 25f, 25, 90f, false).SetDelay(0.5f);
            }
            else if(_event == FSM.ON_LEAVE)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");

                littleDoorHanger.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 1f, Ease.OutCubic);
                bottomNavigation.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.BOTTOM, 0.75f, Ease.InCirc, 0f, offset);
            }
        }

        /// <summary>
        /// Level Failed Transition In and Out
        /// </summary>
        /// <param name="_event">ID associated with the event</param>
        /// <param name="_canvasGroup">CanvasGroup of the panel</param>
        private void TransitionLevelFailed(int _event, CanvasGroup _canvasGroup)
        {
            // Mirrors the level-succeeded handler with its own header and offset but without the
            // shake; its header leaves with InCirc easing where the succeeded header uses
            // OutCubic.
            ElementMoveTransition littleDoorHanger  = LevelFailedHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation  = FindBottomNavigation(_canvasGroup).GetComponent<ElementMoveTransition>();
            Vector3 offset = new Vector3(0f, -45f, 0f);

            if(_event == FSM.ON_ENTER)
            {
                littleDoorHanger.Transition(TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.75f, Ease.InCirc);
                bottomNavigation.Transition(TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.75f, Ease.InCirc, 1f, offset);

            }
            else if(_event == FSM.ON_LEAVE)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");

                littleDoorHanger.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 0.5f, Ease.InCirc);
                bottomNavigation.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.BOTTOM, 0.75f, Ease.InCirc, 0f, offset);
            }
        }

        /// <summary>
        /// Moves three elements: the header from the top, the settings panel from the right, and
        /// the tagged bottom navigation from the right, which then leaves toward the bottom.
        /// </summary>
        private void TransitionSettingsMenu(int _event, CanvasGroup _canvasGroup)
        {
            ElementMoveTransition littleDoorHanger  = SettingsHeader.GetComponent<ElementMoveTransition>();
            ElementMoveTransition settingsPanel     = SettingsPanel.GetComponent<ElementMoveTransition>();
            ElementMoveTransition bottomNavigation  = FindBottomNavigation(_canvasGroup).GetComponent<ElementMoveTransition>();
            Vector3 offset = new Vector3(0f, -60f, 0f);

            if(_event == FSM.ON_ENTER)
            {
                littleDoorHanger.Transition(TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.5f, Ease.InCirc);
                settingsPanel.Transition(TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.5f, Ease.InCirc);
                bottomNavigation.Transition(TransitionType.TRANSITION_IN, TransitionDirection.RIGHT, 0.75f, Ease.InCirc, 0f, offset);


            }
            else if(_event == FSM.ON_LEAVE)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");

                littleDoorHanger.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 1f, Ease.OutCubic);
                settingsPanel.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.RIGHT, 0.5f, Ease.InCirc);
                bottomNavigation.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.BOTTOM, 0.5f, Ease.InCirc, 0f, offset);
            }
        }

        /// <summary>
        /// Only the shop panel moves, in and out through the top. It needs no tagged navigation,
        /// and ShopBar is animated by the planet-selection handler instead.
        /// </summary>
        private void TransitionShop(int _event, CanvasGroup _canvasGroup)
        {
            ElementMoveTransition shopPanel     = ShopPanel.GetComponent<ElementMoveTransition>();
            
            if(_event == FSM.ON_ENTER)
            {
                // Enter uses OutCirc easing and leave uses InCirc, both with a 0.5 value.
                shopPanel.Transition(TransitionType.TRANSITION_IN, TransitionDirection.TOP, 0.5f, Ease.OutCirc);
            }
            else if(_event == FSM.ON_LEAVE)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");
   
                shopPanel.Transition(TransitionType.TRANSITION_OUT, TransitionDirection.TOP, 0.5f, Ease.InCirc);
            }
        }

		#endregion

        #region CORUTTINES
        
        #endregion
        
    }
}
