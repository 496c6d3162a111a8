// Stands in for the TextureScale helper script: resamples a Texture2D in place with bilinear filtering.
using UnityEngine;

public class TextureScale
{
	public static void Bilinear(Texture2D _tex, int _newWidth, int _newHeight)
	{
		int width = _tex.width;
		int height = _tex.height;
		Color[] source = _tex.GetPixels();
		var target = new Color[_newWidth * _newHeight];

		// Corner pixels map onto corner pixels.
		float scaleX = _newWidth > 1 ? (width - 1) / (float)(_newWidth - 1) : 0f;
		float scaleY = _newHeight > 1 ? (height - 1) / (float)(_newHeight - 1) : 0f;

		for (int y = 0; y < _newHeight; y++)
		{
			float sy = y * scaleY;
			int y0 = (int)sy;
			int y1 = y0 + 1 < height ? y0 + 1 : y0;
			float fy = sy - y0;

			for (int x = 0; x < _newWidth; x++)
			{
				float sx = x * scaleX;
				int x0 = (int)sx;
				int x1 = x0 + 1 < width ? x0 + 1 : x0;
				float fx = sx - x0;

				Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], fx);
				Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], fx);
				target[y * _newWidth + x] = Color.Lerp(bottom, top, fy);
			}
		}

		_tex.Reinitialize(_newWidth, _newHeight);
		_tex.SetPixels(target);
		_tex.Apply();
	}
}
