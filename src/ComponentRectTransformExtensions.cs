using UnityEngine;

public static class ComponentRectTransformExtensions
{
	/// <summary>
	/// The component's transform as a RectTransform (null for a plain Transform).
	/// </summary>
	public static RectTransform rectTransform(this Component _component)
	{
		return _component.transform as RectTransform;
	}
}
