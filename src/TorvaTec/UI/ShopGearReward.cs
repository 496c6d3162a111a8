using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    /// <summary>
    /// Reveals drawn gear: one slot per distinct gear with its icon and count, shown one after
    /// another. The gear goes to the player's inventory; after the reveal the panel fades out,
    /// hides and calls back. Slot i is the object named "reward_gear" + i, whose child is the
    /// long-tap target for the gear tool-tip.
    /// </summary>
    public class ShopGearReward : MonoBehaviour
    {
        private const float REVEAL_START = 0.5f;
        private const float REVEAL_STEP = 0.3f;
        private const float REVEAL_HOLD = 1.5f;

        /// <summary>
        /// Number of slots this panel shows.
        /// </summary>
        public int PanelSize;

        public GameObject[] RewardGearObjects;
        public Image[] GearRarityFrames;
        public Image[] GearRarityColors;
        public Image[] GearIcons;
        public TextMeshProUGUI[] GearCounters;

        private readonly List<Tween> m_tweens = new List<Tween>();

        /// <summary>
        /// _shopItem is the shop item the gear was bought with; the reveal looks the same for all.
        /// </summary>
        public void Init(Dictionary<GearData, int> _gears, int _shopItem, Action _onDone)
        {
            foreach (var tween in m_tweens)
            {
                tween.Kill();
            }
            m_tweens.Clear();

            foreach (var slot in RewardGearObjects)
            {
                slot.SetActive(false);
            }

            var persistentData = Game.Instance.Player.PersistentData;
            var slots = Math.Min(PanelSize, RewardGearObjects.Length);
            var index = 0;

            foreach (var entry in _gears)
            {
                persistentData.AddGear(entry.Key.Id, entry.Value);

                if (index < slots)
                {
                    SetSlot(index, entry.Key, entry.Value);
                    var slot = RewardGearObjects[index];
                    m_tweens.Add(DOVirtual.DelayedCall(REVEAL_START + index * REVEAL_STEP, () => RevealSlot(slot)));
                    index++;
                }
            }

            var done = REVEAL_START + index * REVEAL_STEP + REVEAL_HOLD;
            m_tweens.Add(DOVirtual.DelayedCall(done, () =>
            {
                GetComponent<CanvasGroup>().DOFade(0, 0.25f).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                    _onDone();
                });
            }));
        }

        private void SetSlot(int _index, GearData _gear, int _count)
        {
            GearRarityFrames[_index].sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + _gear.Rarity);
            GearIcons[_index].sprite = SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName);
            GearRarityColors[_index].sprite = SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName + "_color");
            GearRarityColors[_index].color = GraphicManager.Instance.RarityColors[_gear.Rarity];
            GearCounters[_index].text = _count + "x";
        }

        private static void RevealSlot(GameObject _slot)
        {
            _slot.SetActive(true);
            _slot.transform.DOPunchScale(Vector3.one * 0.5f, 0.25f, 10, 1);
            MasterAudio.PlaySoundAndForget("ui_transition_burst");
        }
    }
}
