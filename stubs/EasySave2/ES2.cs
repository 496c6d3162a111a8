// Stands in for Easy Save 2's static ES2 class: Exists, Delete and SaveRaw on the four save locations.
public static class ES2
{
	public static bool Exists(string _identifier)
	{
		return Exists(_identifier, new ES2Settings());
	}

	public static bool Exists(string _identifier, ES2Settings _settings)
	{
		return ES2Storage.Exists(_identifier, _settings);
	}

	public static void Delete(string _identifier, ES2Settings _settings)
	{
		ES2Storage.Delete(_identifier, _settings);
	}

	/// <summary>
	/// Stores _param as the whole save, as it is (e.g. the bytes of another writer's stream).
	/// </summary>
	public static void SaveRaw(byte[] _param, string _identifier, ES2Settings _settings)
	{
		ES2Storage.Save(_identifier, _settings, _param);
	}
}
