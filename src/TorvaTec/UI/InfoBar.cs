using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    /// <summary>
    /// Tells over a city which card was played on it, in the color of the player who played it.
    /// </summary>
    public class InfoBar : MonoBehaviour
    {
        private const float SHOW_TIME = 2f;

        public TextMeshProUGUI Text;
        public Image Icon;

        public void Show(Vector3 _position, CardData _cardData, int _playerId)
        {
            // Viewport coordinates used as both anchors pin the bar over the world position.
            Vector2 pos = Camera.main.WorldToViewportPoint(_position);
            this.rectTransform().anchorMin = pos;
            this.rectTransform().anchorMax = pos;

            Text.text = _cardData.Name;
            Text.color = GraphicManager.Instance.PlayerColors[_playerId];
            Icon.sprite = SpriteManager.Instance.GetSprite(_cardData.IconName + "_icon");

            gameObject.SetActive(true);
            DOVirtual.DelayedCall(SHOW_TIME, () => gameObject.SetActive(false));
        }
    }
}
