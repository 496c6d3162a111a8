// Stands in for DOTween's enums and callback delegates (DG.Tweening).
namespace DG.Tweening
{
	public delegate void TweenCallback();

	public delegate void TweenCallback<in T>(T _value);

	public enum Ease
	{
		Unset,
		Linear,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InCirc,
		OutCirc,
		InOutCirc,
		OutBounce
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}
}
