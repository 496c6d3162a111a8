/*
 * Turns a hint type, and for city info a node, into the text of one TextMeshPro label, and shows
 * or hides the bar object that holds that label. SetStatusBarType sends the type through GetText:
 * NODE_INFO text is built by GetNodeInfo from the node's City data, the other named types map to
 * one fixed sentence each, and NONE or any other value clears the text. Setting the text and
 * showing the bar are separate calls, so setting a type does not show a hidden bar.
 */
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// The hint line of the playing and level editor panels: what the current drag will do, or
    /// the stats of a city.
    /// </summary>
    public class StatusBar : MonoBehaviour
    {
        public enum StatusBarType
        {
            NONE,
            NODE_INFO,
            MAKE_CONNECTION,
            SUPPORT_CONNECTION,
            ATTACK_CONNECTION,
            NEUTRAL_CONNECTION,
            COUNTER_CONNECTION,
            CUT_CONNECTION1,
            CUT_CONNECTION2,
            INVALID_CONNECTION1,
            INVALID_CONNECTION2
        }

        public GameObject Bar;
        public TextMeshProUGUI Text;

        /// <summary>
        /// _node is read only for NODE_INFO; every other type ignores it, so callers may leave it
        /// null there.
        /// </summary>
        public void SetStatusBarType(StatusBarType _type, Node _node = null)
        {
            Text.text = GetText(_type, _node);
        }

        /// <summary>
        /// Only the Bar object is switched; Text keeps its last string while hidden and shows it
        /// again when the bar comes back.
        /// </summary>
        public void ToggleStatusBar(bool _show)
        {
            Bar.SetActive(_show);
        }

        private static string GetText(StatusBarType _type, Node _node)
        {
            switch (_type)
            {
                case StatusBarType.NODE_INFO:
                    return GetNodeInfo(_node);
                case StatusBarType.MAKE_CONNECTION:
                    return "Drag to a city to connect";
                case StatusBarType.SUPPORT_CONNECTION:
                    return "Support your city";
                case StatusBarType.ATTACK_CONNECTION:
                    return "Attack the enemy city";
                case StatusBarType.NEUTRAL_CONNECTION:
                    return "Conquer the neutral city";
                case StatusBarType.COUNTER_CONNECTION:
                    return "Counter the attack of this city";
                case StatusBarType.CUT_CONNECTION1:
                    return "Swipe across your connections to cut them";
                case StatusBarType.CUT_CONNECTION2:
                    return "Release to cut your connection to this city";
                case StatusBarType.INVALID_CONNECTION1:
                    return "No line of sight to this city";
                case StatusBarType.INVALID_CONNECTION2:
                    return "Already connected to this city";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Units and stats of a city, e.g. "Units 12/50  ATK 1.0  DEF 1.0  PRD 1.0/s  SPD 3.0".
        /// </summary>
        private static string GetNodeInfo(Node _node)
        {
            // A node that is not a City, or a null _node, gives the fixed text "Barrier".
            City city = _node as City;
            if (city == null)
            {
                return "Barrier";
            }

            NodeData data = city.Data;
            // The (int) cast drops any fraction toward zero, so a count of 12.9 shows as 12. PRD
            // is 1 divided by ProdSpeed, so a ProdSpeed of 0.5 shows "PRD 2.0/s", and a ProdSpeed
            // of 0 gives an infinite value instead of an exception. The "0.0" format follows the
            // current culture's decimal separator.
            return "Units " + (int)city.Container.VirusCount + "/" + data.Space
                   + "  ATK " + data.Attack.ToString("0.0")
                   + "  DEF " + data.Defense.ToString("0.0")
                   + "  PRD " + (1f / data.ProdSpeed).ToString("0.0") + "/s"
                   + "  SPD " + data.LineSpeed.ToString("0.0");
        }
    }
}
