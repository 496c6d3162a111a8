// Stand-in for Unity's rendering objects, which only hold values here (nothing is drawn): Renderer,
// MeshRenderer, Material, Shader, Texture, Texture2D (a readable pixel array; ReadPixels reads a
// black screen) and Sprite. Renderer.material gives the renderer its own copy of a shared material.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3 }

	public class Renderer : Component
	{
		Material m_shared;
		bool m_ownsMaterial;

		public Material material
		{
			get
			{
				if (!m_ownsMaterial)
				{
					m_shared = m_shared != null ? new Material(m_shared) : new Material((Shader)null);
					m_ownsMaterial = true;
				}
				return m_shared;
			}
			set { m_shared = value; m_ownsMaterial = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class Shader : Object
	{
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public Material(Shader _shader) { shader = _shader; name = "Material"; }
		public Material(Material _source)
		{
			shader = _source.shader;
			name = _source.name;
			m_values = new Dictionary<string, object>(_source.m_values);
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string _name, Color _value) { m_values[_name] = _value; }
		public Color GetColor(string _name) { return m_values.TryGetValue(_name, out object v) && v is Color c ? c : Color.white; }
		public void SetFloat(string _name, float _value) { m_values[_name] = _value; }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		Color32[] m_pixels;

		/// <summary>
		/// The format is only stored and _mipChain is ignored, so the texture has one level; Unity
		/// allocates a mip chain when it is true.
		/// </summary>
		public Texture2D(int _width, int _height, TextureFormat _format, bool _mipChain)
		{
			format = _format;
			Reinitialize(_width, _height);
		}

		public TextureFormat format { get; private set; }

		public bool Reinitialize(int _width, int _height)
		{
			width = _width;
			height = _height;
			m_pixels = new Color32[_width * _height];
			return true;
		}

		public void SetPixel(int _x, int _y, Color _color)
		{
			if (_x >= 0 && _y >= 0 && _x < width && _y < height)
				m_pixels[_y * width + _x] = _color;
		}

		public Color[] GetPixels()
		{
			var result = new Color[m_pixels.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = m_pixels[i];
			return result;
		}

		public void SetPixels(Color[] _colors)
		{
			for (int i = 0; i < m_pixels.Length && i < _colors.Length; i++)
				m_pixels[i] = _colors[i];
		}

		public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }

		// The screen is never drawn, so the pixels read are black.
		public void ReadPixels(Rect _source, int _destX, int _destY, bool _recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)_source.height; y++)
				for (int x = 0; x < (int)_source.width; x++)
					SetPixel(_destX + x, _destY + y, Color.black);
		}

		/// <summary>
		/// Apply does nothing here; Unity uploads the changed pixels to the GPU, which this stub
		/// has no use for since pixels live in the array.
		/// </summary>
		public void Apply(bool _updateMipmaps = true, bool _makeNoLongerReadable = false) { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot, float _pixelsPerUnit = 100f)
		{
			// pivot is given normalized and kept in pixels, as Unity does
			return new Sprite { texture = _texture, rect = _rect, pivot = Vector2.Scale(_pivot, _rect.size), pixelsPerUnit = _pixelsPerUnit };
		}
	}
}
