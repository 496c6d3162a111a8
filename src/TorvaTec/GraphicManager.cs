using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Shared look settings: container effects, player colours (index = player id 0..4, 0 is
	/// neutral), gear rarity colours (0..4) and the planet colours with their colour corrections.
	/// </summary>
	public class GraphicManager : MonoBehaviour
	{
		public float		ContainerFullEffectDuration	= 0.5f;
		public Color		WeakPlayerColor				= new Color(0.5f, 0.5f, 0.5f, 1f);
		public float		ContainerRotateSpeed		= 30f;
		public float		ContainerScaleSmoothTime	= 0.3f;
		public float		ContainerMinScale			= 0.2f;
		public float		ContainerMaxScale			= 1.0f;
		public float		ContainerMinDisplayScale	= 0.25f;
		public float		PaintCookieScale			= 2.0f;

		public Color[]		PlayerColors				=
		{
			new Color(0.6f, 0.6f, 0.6f, 1f),	// neutral
			new Color(0.27f, 0.58f, 0.88f, 1f),	// human
			new Color(0.82f, 0.2f, 0.23f, 1f),
			new Color(0.96f, 0.78f, 0.2f, 1f),
			new Color(0.53f, 0.6f, 0.15f, 1f)
		};

		public Color[]		RarityColors				=
		{
			new Color(0.8f, 0.8f, 0.8f, 1f),	// common
			new Color(0.3f, 0.8f, 0.3f, 1f),	// uncommon
			new Color(0.25f, 0.5f, 1f, 1f),		// rare
			new Color(0.65f, 0.3f, 0.9f, 1f),	// epic
			new Color(1f, 0.6f, 0.1f, 1f)		// legendary
		};

		public Color[]		PlanetColors				=
		{
			new Color(0.55f, 0.45f, 0.35f, 1f),
			new Color(0.35f, 0.5f, 0.6f, 1f),
			new Color(0.6f, 0.35f, 0.3f, 1f),
			new Color(0.4f, 0.55f, 0.35f, 1f),
			new Color(0.5f, 0.45f, 0.6f, 1f)
		};

		/// <summary>
		/// One colour lookup texture per planet colour; none by default (no correction).
		/// </summary>
		public Texture[]	PlanetColorCorrections		= new Texture[5];

		public static GraphicManager Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}
	}
}
