// Stands in for Easy Save 2's ES2Settings: where a save goes. No key exists, so encrypt changes nothing.
public sealed class ES2Settings
{
	public enum SaveLocation
	{
		PlayerPrefs,
		File,
		Resources,
		Memory
	}

	public SaveLocation saveLocation = SaveLocation.File;
	public bool encrypt = false;
}
