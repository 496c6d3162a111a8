using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// The planet selection screen. It holds the gear tool-tip that the result screens share;
    /// choosing planet, difficulty and gear sets Game.Planet, Game.Difficulty and
    /// Game.SelectedGear before entering the playing state.
    /// </summary>
    public class PlanetSelectionPanel : MonoBehaviour
    {
        public GearCardToolTip GearCardToolTip;
    }
}
