using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// A barrier node blocks connections while it is active. A dynamic barrier waits StartTime
	/// seconds and then switches between active and not active every ChangeTime seconds. An
	/// exploded barrier is gone for the rest of the level.
	/// </summary>
	public class Barrier : Node
	{
		public GameObject               BarrierObject;                                      // shield, shown while active

		private BarrierAnimationState   m_state;
		private Vector3                 m_scale;
		private float                   m_timer;                                            // seconds into the current phase, negative before StartTime
		private bool                    m_exploding;
		private bool                    m_exploded;
		private float                   m_explodeDelay;
		private float                   m_explodeDuration;
		private float                   m_explodeTimer;

		protected override void Awake()
		{
			base.Awake();
			m_scale = transform.localScale;
		}

		//-------------------------------------------------------------------------------------------
		// initializes the barrier; it becomes ready on its first update.
		//
		public void Init(Vector3 _position, bool _dynamic, float _changeTime, float _startTime)
		{
			transform.position      = _position;
			transform.localScale    = m_scale;
			Data.ChangeTime         = _changeTime;
			Data.StartTime          = _startTime;
			Ready                   = false;
			m_exploding             = false;
			m_exploded              = false;
			SetDynamic(_dynamic);
		}

		//-------------------------------------------------------------------------------------------
		// turns switching on or off and restarts the barrier as active.
		//
		public void SetDynamic(bool _dynamic)
		{
			Data.DynamicBarrier = _dynamic;
			m_timer             = -Data.StartTime;
			SetState(BarrierAnimationState.ACTIVE);
			NodeUI.BarrierProgress.gameObject.SetActive(_dynamic);
			NodeUI.BarrierProgress.MaxValue = Data.ChangeTime;
			NodeUI.BarrierProgress.Value    = 0f;
		}

		//-------------------------------------------------------------------------------------------
		// after _delay seconds the barrier stops blocking and shrinks away within _duration seconds.
		//
		public void Explode(float _duration, float _delay)
		{
			if (m_exploding || m_exploded)
			{
				return;
			}

			m_exploding         = true;
			m_explodeDuration   = _duration;
			m_explodeDelay      = _delay;
			m_explodeTimer      = 0f;
		}

		//-------------------------------------------------------------------------------------------
		// true while the barrier blocks connections.
		//
		public bool IsActive()
		{
			return m_state == BarrierAnimationState.ACTIVE;
		}

		private void Update()
		{
			if (!Ready)
			{
				Game.Instance.Playfield.SetNodeReady(this);
			}

			if (!Game.Instance.IsPlaying())
			{
				return;
			}

			if (m_exploding)
			{
				UpdateExplosion();
				return;
			}

			if (!Data.DynamicBarrier || m_exploded)
			{
				return;
			}

			m_timer += Time.deltaTime;
			if (m_timer >= Data.ChangeTime)
			{
				m_timer -= Data.ChangeTime;
				SetState(m_state == BarrierAnimationState.ACTIVE ? BarrierAnimationState.NOT_ACTIVE : BarrierAnimationState.ACTIVE);
			}

			NodeUI.BarrierProgress.Value = Mathf.Max(m_timer, 0f);
		}

		private void UpdateExplosion()
		{
			if (m_explodeDelay > 0f)
			{
				m_explodeDelay -= Time.deltaTime;
				return;
			}

			if (!m_exploded)
			{
				m_exploded = true;
				SetState(BarrierAnimationState.NOT_ACTIVE);
				NodeUI.BarrierProgress.gameObject.SetActive(false);
			}

			m_explodeTimer += Time.deltaTime;
			transform.localScale = m_scale * Mathf.Clamp01(1f - m_explodeTimer / m_explodeDuration);
			if (m_explodeTimer >= m_explodeDuration)
			{
				m_exploding = false;
				gameObject.SetActive(false);
			}
		}

		private void SetState(BarrierAnimationState _state)
		{
			m_state = _state;
			if (BarrierObject)
			{
				BarrierObject.SetActive(_state == BarrierAnimationState.ACTIVE);
			}
		}
	}
}
