using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    /// <summary>
    /// A card slot of the playing panel: shows its card and tells whether it can be dragged.
    /// </summary>
    public class PlayCardHandler : MonoBehaviour
    {
        /// <summary>
        /// The status bar of the active panel; it shows the city under a dragged card.
        /// </summary>
        public static StatusBar StatusBar;

        public Image Frame;
        public Image Icon;
        public TextMeshProUGUI Name;

        public CardData CardData { get; private set; }
        public bool Interactive { get; private set; }

        /// <summary>
        /// Shows _card; the player's cards are interactive, the AI's cards are only shown.
        /// </summary>
        public void SetNextCard(CardData _card, bool _interactive)
        {
            CardData = _card;
            Interactive = _interactive;
            if (_card == null)
            {
                return;
            }

            Frame.sprite = _card.GetCardFrame("cardBG");
            Frame.material = _card.GetCardMaterial();
            Icon.sprite = SpriteManager.Instance.GetSprite(_card.IconName + "_icon");
            Name.text = _card.Name;
        }
    }
}
