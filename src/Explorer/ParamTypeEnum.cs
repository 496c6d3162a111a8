/*
 * Enum of parameter kinds, with two names sharing the value 0.
 */
namespace Explorer
{
	public enum ParamTypeEnum : int
	{
		MIN_MAX = 0,
		/// <summary>
		/// Equal to MIN_MAX, so the two names cannot be told apart at runtime.
		/// </summary>
		MIN_MAX_INT = 0,
		VALUE = 1,
	}
}
