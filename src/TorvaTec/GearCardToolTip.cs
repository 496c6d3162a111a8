using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using GarneRa;
using HedgehogTeam.EasyTouch;

using System.Collections.Generic;

namespace TorvaTec
{
    /// <summary>
    /// A pop-up listing a gear item's cards, with the details of the selected card. A tap outside
    /// the pop-up closes it.
    /// </summary>
    public class GearCardToolTip : MonoBehaviour
    {
        public RectTransform Background;
        public TextMeshProUGUI HeaderName;
        public TextMeshProUGUI HeaderDescription;
        public TextMeshProUGUI CardDescription;
        public TextMeshProUGUI CardName;
        public GameObject[] Cards;
        public TextMeshProUGUI[] CardCount;
        public Image[] CardIcon;
        public Image[] CardFrame;
        public float YOffset = 50.0f;

        private CanvasGroup m_canvasGroup = null;
        private Tween m_subscribeTween = null;

        readonly private List<CardData> m_cardDataList = new List<CardData>();

        /// <summary>
        /// Show the tool-tip on the title screen.
        /// </summary>
        /// <param name="_gearData">Data of the gear card.</param>
		/// <param name="_position">Position of the tool-tip canvas.</param>
        public void Show( GearData _gearData, Vector3 _position )
        {
            if( m_canvasGroup == null )
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
            }

            // The list is rebuilt on every Show, so list index i always matches card slot i.
            m_cardDataList.Clear();

            HeaderName.text = _gearData.Name;
            HeaderDescription.text = _gearData.Description;

            foreach( GameObject card in Cards )
            {
                card.SetActive( false );
            }

            int index = 0;
            // Each CardCounts entry fills the next slot in enumeration order. Cards, CardIcon,
            // CardCount and CardFrame must each have at least as many entries as CardCounts.
            foreach( KeyValuePair<string, int> cardKey in _gearData.CardCounts )
            {
                CardData cardData = GachaManager.Instance.CardPool[ cardKey.Key ];
                CardIcon[ index ].sprite = SpriteManager.Instance.GetSprite( cardData.IconName + "_icon" );
                // The icon is sized to the sprite's own pixel rectangle.
                CardIcon[ index ].rectTransform.sizeDelta = new Vector2( CardIcon[ index ].sprite.rect.width, CardIcon[ index ].sprite.rect.height );
                CardCount[ index ].text = cardKey.Value.ToString() + "x";

                Cards[ index ].SetActive( true );

                m_cardDataList.Add( cardData );

                CardFrame[ index ].sprite = cardData.GetCardFrame( "cardBG" );
                CardFrame[ index ].material = cardData.GetCardMaterial();
                ++index;
            }

            // Raises the pop-up by half its height minus YOffset. For example, a height of 300
            // with YOffset 50 gives y += 100.
            _position.y += this.rectTransform().sizeDelta.y * 0.5f - YOffset;


            this.rectTransform().anchoredPosition = _position;

            gameObject.SetActive( true );

            // A fade still running, such as a pending hide, is stopped and alpha is reset before
            // fading, so every Show fades in from invisible and stays shown.
            m_canvasGroup.DOKill();
            m_canvasGroup.alpha = 0.0f;
            m_canvasGroup.DOFade( 1.0f, 0.25f );

            // Setting isOn to a value it already has raises no change event. The details are
            // therefore refreshed by hand. This needs at least one card.
            Cards[ 0 ].GetComponent<Toggle>().isOn = true;
            OnChangeSelection( "0" );
        }

        /// <summary>
        /// Show card details of the selected gear card.
        /// </summary>
        /// <param name="_button">Determines what gear card toggle is currently selected.</param>
        public void OnChangeSelection( string _button )
        {
            // _button is the slot index as text. Text that is not a number throws, and the index
            // must be below the number of cards shown.
            int index = int.Parse( _button );

            CardDescription.text = m_cardDataList[ index ].Description;
            CardName.text = m_cardDataList[ index ].Name;
        }

        /// <summary>
        /// Hide the tool-tip and disable.
        /// </summary>
        public void Hide()
        {
            // A tap while hidden must not start a fade on an inactive object.
            if( !gameObject.activeSelf )
            {
                return;
            }

            m_canvasGroup.DOFade( 0.0f, 0.25f ).OnComplete( OnHideComplete );
        }

        private void OnHideComplete()
        {
            gameObject.SetActive( false );
        }

        /// <summary>
        /// Unity event function. Add delegate functions.
        /// </summary>      
        private void OnEnable()
        {
            // For the first 0.25 s after enabling, taps are not handled.
            m_subscribeTween = DOVirtual.DelayedCall( 0.25f, () => 
            {
                // Register the delegate to the input methods
                EasyTouch.On_SimpleTap += OnSimpleTap;
            } );
        }

        /// <summary>
        /// Unity event function. Removes delegate functions.
        /// </summary>   
        private void OnDisable()
        {
            // Never forget to remove event to avoid errors. A subscription still waiting for its
            // delay is dropped too.
            m_subscribeTween.Kill();
            EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        /// <summary>
        /// Call if the screen is tapped.
        /// </summary>
        /// <param name="_gesture">Gesture event function.</param>   
        private void OnSimpleTap( Gesture _gesture )
        {
            // Any Button closes the pop-up. A direct child of the pop-up, or a child of a toggle
            // whose name contains "Card", keeps it open. Every other tap closes it.
            if( _gesture.IsOverUIElement() )
            {
                Button button = _gesture.pickedUIElement.GetComponent<Button>();
                if( button != null )
                {
                    Hide();
                    return;
                }

                GearCardToolTip toolTip = _gesture.pickedUIElement.GetComponent<GearCardToolTip>();
                if( toolTip == null && _gesture.pickedUIElement.transform.parent != null )
                {
                    toolTip = _gesture.pickedUIElement.transform.parent.GetComponent<GearCardToolTip>();

                    if( toolTip != null )
                    {
                        return;
                    }

                    Toggle toggle = _gesture.pickedUIElement.transform.parent.GetComponent<Toggle>();
                    if( toggle != null && toggle.name.Contains( "Card" ) )
                    {
                        return;
                    }
                }
            }

            Hide();
        }
    }
}
