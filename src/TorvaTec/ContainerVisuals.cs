/*
 * Drives the on-screen look of a node container. Each frame it reads the container's virus count,
 * space and scale limit from NodeContainer, turns the fill ratio into a smoothed object scale, and
 * spins the object while it isn't full. Alongside this, a DOTween punch-scale tween restarts
 * itself on every audio beat. While a punch plays it blocks the per-frame scaling, so the two
 * never write localScale at once. Init must run before Update does anything, and Quit stops both.
 */
using UnityEngine;
using DG.Tweening;

namespace TorvaTec
{
    public class ContainerVisuals : MonoBehaviour
    {
        public GameObject ContainerObject;
        public Renderer ContainerRenderer;
        public GameObject PaintObject;
        public Renderer PaintCookieRenderer;

        /// <summary>
        /// Punch used once Scale has reached the max scale; with its zero default a full container
        /// doesn't visibly pulse.
        /// </summary>
        public Vector3 BeatPunchFull = new Vector3(0.0f, 0.0f, 0.0f);
        public Vector3 BeatPunch = new Vector3(0.1f, 0.1f, 0.1f);
        public float Scale { get; private set; }

        private float m_smoothScale = 0.0f;
        private float m_scaleVelocity = 0.0f;
        private Color m_currentColor;
        private Tweener m_bpmTweener;
        private NodeContainer m_nodeContainer;
        private float m_rotSpeedModifier = 0.0f;
        private float m_maxScale = 0.0f;
        private Tweener m_displayAsFullTweener;
        /// <summary>
        /// True while a beat punch is playing; UpdateScale then returns early so it doesn't
        /// overwrite the punch's localScale.
        /// </summary>
        private bool m_blockAutoScale;

        public void Init(NodeContainer _nodeContainer)
        {
            // Killing any earlier beat tween before starting a new loop keeps two pulse chains
            // from running after a second Init.
            if (m_bpmTweener != null)
                m_bpmTweener.Kill();
            m_nodeContainer = _nodeContainer;
            m_maxScale = 1.0f;
            TriggerBeatPulse();
            m_blockAutoScale = false;
            UpdateScale();
            if (ContainerObject)
                ContainerObject.transform.localEulerAngles = Vector3.up * Random.Range(0.0f, 360.0f);
        }

        public void Quit()
        {
            m_nodeContainer = null;
            if (m_bpmTweener != null)
                m_bpmTweener.Kill();
            m_blockAutoScale = false;
        }

        public void ToggleFullEffect(bool _full)
        {
            if (_full)
            {
                if (m_displayAsFullTweener == null)
                {
                    // Created once and reused afterwards: it yoyos _ColorAdd forever (-1 loops)
                    // toward twice the current color, and that target is taken from m_currentColor
                    // at creation, so a later SetColor doesn't change it.
                    m_displayAsFullTweener = ContainerRenderer.material.DOColor(m_currentColor + m_currentColor, "_ColorAdd", GraphicManager.Instance.ContainerFullEffectDuration).SetLoops(-1, LoopType.Yoyo);
                }
                else
                {
                    m_displayAsFullTweener.Play();
                }
            }
            else
            {
                if (m_displayAsFullTweener != null)
                {
                    m_displayAsFullTweener.Pause();
                    // Pausing leaves the shader value wherever the fade stopped, so it is reset to
                    // black to remove the added glow.
                    ContainerRenderer.material.SetColor("_ColorAdd", Color.black);
                }
            }
        }

        public void SetColor(Color _color)
        {
            m_currentColor = _color;
            ContainerRenderer.material.SetColor("_ColorA", _color);
            Color weakCol = GraphicManager.Instance.WeakPlayerColor;
            // _ColorB moves toward the weak player color by that color's own alpha: alpha 0 keeps
            // _color, alpha 1 gives the weak color outright.
            ContainerRenderer.material.SetColor("_ColorB", Color.Lerp(_color, weakCol, weakCol.a));
            PaintCookieRenderer.material.color = _color;
        }

        private void TriggerBeatPulse()
        {
            Vector3 punch = Scale >= m_maxScale ? BeatPunchFull : BeatPunch;
            // Waits until the next beat reported by AudioSystem, then punches for 0.1 s with no
            // vibrato; SetUpdate(true) makes it ignore Time.timeScale. OnComplete starts the next
            // pulse, so the chain keeps itself going until killed.
            m_bpmTweener = ContainerObject.transform.DOPunchScale(punch, 0.1f, 0, 1f).SetUpdate(true).SetDelay(AudioSystem.Instance.getTimeToNextBeat())
                .OnStart(delegate { m_blockAutoScale = true; }).SetRecyclable().OnComplete(RestartTriggerBeat);
        }

        private void RestartTriggerBeat()
        {   
            m_blockAutoScale = false;
            m_bpmTweener.Kill();
            TriggerBeatPulse();
        }

        void OnDisable()
        {
            m_bpmTweener.Kill();
        }

        void Update()
        {
            if (m_nodeContainer == null)
                return;
            if (ContainerObject == null)
                return;
            
            m_maxScale = m_nodeContainer.Data.GetContainerScale();

            UpdateScale();

            if (Scale < m_maxScale)
            {
                // Rotation speed scales by OrigProdSpeed / ProdSpeed, so 2 / 4 gives 0.5; a
                // ProdSpeed of zero or less stops the rotation.
                m_rotSpeedModifier = m_nodeContainer.Data.ProdSpeed > 0.0f ? m_nodeContainer.Data.OrigProdSpeed / m_nodeContainer.Data.ProdSpeed : 0.0f;
                ContainerObject.transform.Rotate(Vector3.up * Time.deltaTime * GraphicManager.Instance.ContainerRotateSpeed * m_rotSpeedModifier);
            }
        }

        private void UpdateScale(bool _force = false)
        {
            if (m_blockAutoScale)
                return;
            // With no space there is no ratio to compute, so the last applied scale stays.
            if (m_nodeContainer.Data.Space == 0 || m_maxScale <= 0.0f)
                return;

            // Example: 5 viruses in 10 space with max scale 1 gives Scale 0.5, and the displayed
            // value then eases toward it by SmoothDamp over ContainerScaleSmoothTime.
            if (m_nodeContainer.Data.Space > 0)
                Scale = (m_nodeContainer.VirusCount / (float)m_nodeContainer.Data.Space) * m_maxScale;
            else
                Scale = 0.0f;

            m_smoothScale = _force ? Scale : Mathf.SmoothDamp(m_smoothScale, Scale, ref m_scaleVelocity, GraphicManager.Instance.ContainerScaleSmoothTime);
            m_smoothScale = Mathf.Clamp(m_smoothScale, 0.0f, m_maxScale);
            // Mathf.Lerp clamps its t to 0..1, so any smoothed value above 1 yields
            // ContainerMaxScale.
            float finalScale = Mathf.Lerp(GraphicManager.Instance.ContainerMinScale, GraphicManager.Instance.ContainerMaxScale, m_smoothScale);
            if (float.IsNaN(finalScale))
            {
                finalScale = 0.0f;
            }
            // Below the display threshold the object is hidden rather than drawn tiny.
            ContainerObject.SetActive(finalScale > GraphicManager.Instance.ContainerMinDisplayScale);
            ContainerObject.transform.localScale = Vector3.one * finalScale;
            ContainerRenderer.material.SetFloat("_Fill", m_maxScale - finalScale);

            // Paint cookie
            if (PaintObject)
                PaintObject.transform.localScale = Vector3.one * GraphicManager.Instance.PaintCookieScale * finalScale;
        }
    }
}
