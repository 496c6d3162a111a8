/*
 * Contract for any type that exposes a read-only Unity Rect.
 */
using UnityEngine;

namespace GarneRa {
	public interface IHasRect {
		Rect Rectangle { get; }
	}
}
