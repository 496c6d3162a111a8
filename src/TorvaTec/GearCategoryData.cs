namespace TorvaTec
{
	/// <summary>
	/// A gear category, unlocked once the player has earned Stars medals.
	/// </summary>
	public class GearCategoryData
	{
		public int		Id;
		public string	Name;
		public int		Stars;
	}
}
