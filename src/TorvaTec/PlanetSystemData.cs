namespace TorvaTec
{
	/// <summary>
	/// A planet system from Data/Planets.json, open once the player has earned Stars medals.
	/// </summary>
	public class PlanetSystemData
	{
		public int		Id;
		public string	Name;
		public int		Stars;
	}
}
