/*
 * Seven tag constants numbered from 1, so CLASS is 2 and FLOAT_VALUE is 7.
 */
namespace GarneRa {
	public enum JSONBinaryTag{
		ARRAY = 1,
		CLASS,
		VALUE,
		INT_VALUE,
		DOUBLE_VALUE,
		BOOL_VALUE,
		FLOAT_VALUE,
	}
}
