using UnityEngine;
using DG.Tweening;
using UnityEngine.Assertions;
using GarneRa;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;


namespace TorvaTec.UI
{
	#region Enums
	/// <summary>
	/// This enum describes the directions a transition can move an object in
	/// </summary>
	public enum TransitionDirection{
		LEFT,
		RIGHT,
		TOP,
		BOTTOM
	}

	/// <summary>
	/// This enum describes the direction of a transition effect
	/// </summary>
	public enum TransitionType{
		/// <summary>
		/// TRANSITION_IN has the value 0 and is the default when no type is set.
		/// </summary>
		TRANSITION_IN,
		TRANSITION_OUT
	}

	/// <summary>
	/// Left has the value 0 and is the default fill direction.
	/// </summary>
	public enum BarFillDirection {
		Left,
		Right
	}
	#endregion
}
