using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    /// <summary>
    /// The Image of a card slot that covers the card while the player's card cool down runs; the
    /// covered part shrinks as the cool down ends.
    /// </summary>
    public class CoolDownOverlay : MonoBehaviour
    {
        private Image m_image;

        public void Init(Sprite _sprite)
        {
            GetImage().sprite = _sprite;
        }

        private void Update()
        {
            PlayerData data = Game.Instance.Player.Data;
            if (data == null)
            {
                return;
            }

            GetImage().fillAmount = Mathf.Clamp01(data.CardCoolDownTimer / PlayerData.CARD_COOLDOWN_TIME);
        }

        /// <summary>
        /// Fetched when first needed: the playing panel sets the sprite from its own OnEnable,
        /// which can come before this object's Awake.
        /// </summary>
        private Image GetImage()
        {
            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }

            return m_image;
        }
    }
}
