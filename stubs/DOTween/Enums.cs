// Stands in for DOTween's enums and callback delegates (DG.Tweening).
namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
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
