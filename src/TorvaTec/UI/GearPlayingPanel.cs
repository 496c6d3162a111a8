/*
 * Holds inspector references for a gear panel during play: the card count text, the gear frame and
 * icon images, and per-card handler and cooldown arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

using TMPro;

namespace TorvaTec.UI
{
    public class GearPlayingPanel : MonoBehaviour
    {
        public const int MAX_ACTIVE_CARDS = 3;

        public TextMeshProUGUI CardCount;

        public Image GearFrame;
        public Image GearIcon;
        public Image GearIconRarity;

        public PlayCardHandler[] PlayCardHandlerList;
        public CoolDownOverlay[] CoolDownOverlayList;
    }
}
