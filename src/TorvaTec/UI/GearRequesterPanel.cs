/*
 * Shows a prompt with a header text and fades it in. A button press plays a click sound, hands the
 * button's string to the callback stored by Show, then fades the panel out and deactivates it.
 * OnButton must follow a Show, since the callback is only set there.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using GarneRa.FSM;

using System;
using TorvaTec.UI;
using TMPro;

namespace TorvaTec.UI
{
    public class GearRequesterPanel : MonoBehaviour
    {
        public const int CONTINUE_BUTTON    = 0x00;
        public const int BACK_BUTTON        = 0x01;
        public const int GETMOREGEAR_BUTTON = 0x02;

        public TextMeshProUGUI HeaderText;

        public GameObject BackButton;
        public GameObject GetMoreGear;

        private Action<string> m_action = null;

        private Tween m_fadeOutTween = null;

        public void Show( string _text, Action<string> _action, bool _noGearLeft )
        {
            m_action = _action;

            HeaderText.text = _text;
            gameObject.SetActive( true );


            // Killing a pending fade-out keeps its completion from deactivating the panel that was
            // just shown.
            if( m_fadeOutTween != null )
            {
                m_fadeOutTween.Kill();
            }
            m_fadeOutTween = null;

            // Exactly one of the two buttons is shown: get-more-gear when no gear is left, back
            // otherwise.
            GetMoreGear.SetActive( _noGearLeft );
            BackButton.SetActive( !_noGearLeft );

            GetComponent<CanvasGroup>().DOFade( 1.0f, 0.25f );
        }

        private void Hide()
        {
            m_fadeOutTween = GetComponent<CanvasGroup>().DOFade( 0.0f, 0.25f ).OnComplete( () =>
            {
                gameObject.SetActive( false );
            } );
        }

        /// <summary>
        /// Button function to determine what player had selected from the two option.
        /// </summary>
        /// <param name="_result">Used to determine what button player pressed.</param>
        public void OnButton( string _result )
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget( "ui_button" );

            m_action( _result );
            Hide();
        }

        void OnDisable()
        {
            // Passing true completes any canvas-group fade at its end value before killing it.
            GetComponent<CanvasGroup>().DOKill( true );
        }

        void OnDestroy()
        {
            OnDisable();
        }
    }
}
