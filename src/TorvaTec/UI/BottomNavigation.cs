/*
 * Binds one click handler per button, in array order, and shows only the bound buttons.
 * ShowButtons and HideButtons then toggle that same set, and each matching visual follows its
 * button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    /// <summary>
    /// The button bar at the bottom of a panel. InitButtons binds the panel's methods to the
    /// buttons in order; buttons without a method stay hidden.
    /// </summary>
    public class BottomNavigation : MonoBehaviour
    {
        public Button[] ActiveButtons;
        public Image[] ButtonVisuals;

        private int m_numButtons;

        public void InitButtons(Action[] _buttonMethods)
        {
            m_numButtons = Math.Min(_buttonMethods.Length, ActiveButtons.Length);

            for (var i = 0; i < ActiveButtons.Length; i++)
            {
                // Listeners from an earlier InitButtons call are cleared on every button, so
                // buttons past the new count no longer fire old handlers.
                ActiveButtons[i].onClick.RemoveAllListeners();
                if (i < m_numButtons)
                {
                    var method = _buttonMethods[i];
                    ActiveButtons[i].onClick.AddListener(() => method());
                }
            }

            ShowButtons();
        }

        public void ShowButtons()
        {
            SetButtonsActive(true);
        }

        public void HideButtons()
        {
            SetButtonsActive(false);
        }

        private void SetButtonsActive(bool _active)
        {
            for (var i = 0; i < ActiveButtons.Length; i++)
            {
                // With 2 methods and 4 buttons, buttons 0 and 1 show and 2 and 3 stay hidden.
                var show = _active && i < m_numButtons;
                ActiveButtons[i].gameObject.SetActive(show);
                // Visuals are optional and may be fewer than the buttons.
                if (ButtonVisuals != null && i < ButtonVisuals.Length)
                {
                    ButtonVisuals[i].gameObject.SetActive(show);
                }
            }
        }
    }
}
