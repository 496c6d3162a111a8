using System.Collections.Generic;

namespace TorvaTec.Story
{
	/// <summary>
	/// A story dialog from Data/Dialogs.json, shown once when its planet is played.
	/// </summary>
	public class DialogData
	{
		/// <summary>
		/// One line: Commander1 stands left, Commander2 right (-1 leaves a side empty), SideLeft
		/// picks the speaker. An empty Text shows only the commanders.
		/// </summary>
		public class DialogLine
		{
			public int		Commander1;
			public int		Commander2;
			public bool		SideLeft;
			public string	Text;
		}

		public int				Id;
		public int				Planet;
		public List<DialogLine>	DialogLines;
	}
}
