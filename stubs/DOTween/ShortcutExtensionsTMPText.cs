// Stands in for DOTween's TextMesh Pro shortcut (DG.Tweening): DOText writes the new text in, one character after the other.
using TMPro;

namespace DG.Tweening
{
	public static class ShortcutExtensionsTMPText
	{
		public static Tweener DOText(this TMP_Text _target, string _endValue, float _duration, bool _richTextEnabled = true)
		{
			string start = string.Empty;
			string end = _endValue ?? string.Empty;
			return ShortcutExtensions.To(_target, _duration, () => start = _target.text ?? string.Empty, t =>
			{
				int shown = (int)System.Math.Round(end.Length * t);
				_target.text = end.Substring(0, shown) + (shown < start.Length ? start.Substring(shown) : string.Empty);
			}).SetEase(Ease.Linear);
		}
	}
}
