namespace TorvaTec
{
	/// <summary>
	/// Where a save game lives; the values equal SaveGameManager's CLOUD_DATA, PREFS_DATA and
	/// FILE_DATA.
	/// </summary>
	public enum eDataSource
	{
		CLOUD		= 0,
		PREFERENCES	= 1,
		FILE		= 2
	}
}
