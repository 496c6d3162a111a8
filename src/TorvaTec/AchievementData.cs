namespace TorvaTec
{
	/// <summary>
	/// An achievement from Data/Achievements.json. Key names a constant of GooglePlayResources and
	/// Id is that constant's value.
	/// </summary>
	public class AchievementData
	{
		public string	Key;
		public string	Id;
		public bool		Completed;
		public bool		Revealed;
	}
}
