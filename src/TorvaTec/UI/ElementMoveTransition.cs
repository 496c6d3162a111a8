using DG.Tweening;
using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// Moves a UI element in from, or out to, one side of the screen. The element's place in the
    /// layout is taken at the first transition; the offset shifts both ends of the move.
    /// </summary>
    public class ElementMoveTransition : MonoBehaviour
    {
        /// <summary>
        /// How far off its place the element starts or ends.
        /// </summary>
        public float Distance = 2000f;

        private Vector3 m_homePosition;
        private bool m_homeKnown;
        private Tween m_tween;

        public void Transition(TransitionType _type, TransitionDirection _direction, float _duration, Ease _ease,
            float _delay = 0f, Vector3 _offset = default(Vector3))
        {
            if (!m_homeKnown)
            {
                m_homePosition = transform.localPosition;
                m_homeKnown = true;
            }

            if (m_tween != null)
            {
                m_tween.Kill();
            }

            var onScreen = m_homePosition + _offset;
            var offScreen = onScreen + GetDirection(_direction) * Distance;

            var from = _type == TransitionType.TRANSITION_IN ? offScreen : onScreen;
            var to = _type == TransitionType.TRANSITION_IN ? onScreen : offScreen;

            transform.localPosition = from;
            m_tween = transform.DOLocalMove(to, _duration).SetEase(_ease).SetDelay(_delay);
        }

        private static Vector3 GetDirection(TransitionDirection _direction)
        {
            switch (_direction)
            {
                case TransitionDirection.LEFT:
                    return new Vector3(-1f, 0f, 0f);
                case TransitionDirection.RIGHT:
                    return new Vector3(1f, 0f, 0f);
                case TransitionDirection.TOP:
                    return new Vector3(0f, 1f, 0f);
                default:
                    return new Vector3(0f, -1f, 0f);
            }
        }
    }
}
