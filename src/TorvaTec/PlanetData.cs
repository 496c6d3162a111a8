namespace TorvaTec
{
	/// <summary>
	/// A planet from Data/Planets.json. Its level is Levels/&lt;Name without spaces&gt;.bytes.
	/// </summary>
	public class PlanetData
	{
		public int		Id;
		public string	Name;
		public string	StoryName;
		public int		Difficulties;
		public int		SystemOrGalaxy;
		public bool		Elite;
	}
}
