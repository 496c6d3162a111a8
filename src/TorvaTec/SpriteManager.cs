using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Hands out sprites by name. The art is not part of the project, so every sprite is a blank
	/// placeholder with the asked name, made once and cached.
	/// </summary>
	public class SpriteManager : MonoBehaviour
	{
		private readonly Dictionary<string, Sprite>	m_sprites	= new Dictionary<string, Sprite>();
		private Texture2D							m_blank;

		public static SpriteManager Instance { get; private set; }

		private void Awake()
		{
			Instance		= this;
		}

		public Sprite GetSprite(string _name)
		{
			Sprite sprite;
			if (m_sprites.TryGetValue(_name, out sprite))
				return sprite;

			if (m_blank == null)
				m_blank		= new Texture2D(64, 64, TextureFormat.RGB24, false);

			sprite			= Sprite.Create(m_blank, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
			sprite.name		= _name;
			m_sprites.Add(_name, sprite);
			return sprite;
		}
	}
}
