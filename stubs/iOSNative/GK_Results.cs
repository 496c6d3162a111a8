// Stands in for iOS Native's GameKit saved-game results: GK_SaveResult, GK_FetchResult, GK_SaveRemoveResult,
// GK_SavesResolveResult and GK_SaveDataLoaded.
using System.Collections.Generic;
using SA.Common.Models;

public class GK_SaveResult : Result
{
	public GK_SaveResult()
	{
	}

	public GK_SaveResult(Error _error) : base(_error)
	{
	}
}

public class GK_SaveRemoveResult : Result
{
	public GK_SaveRemoveResult()
	{
	}

	public GK_SaveRemoveResult(Error _error) : base(_error)
	{
	}
}

public class GK_FetchResult : Result
{
	public GK_FetchResult(List<GK_SavedGame> _savedGames)
	{
		SavedGames = _savedGames;
	}

	public GK_FetchResult(Error _error) : base(_error)
	{
		SavedGames = new List<GK_SavedGame>();
	}

	public List<GK_SavedGame> SavedGames { get; private set; }
}

public class GK_SavesResolveResult : Result
{
	public GK_SavesResolveResult(List<GK_SavedGame> _savedGames)
	{
		SavedGames = _savedGames;
	}

	public GK_SavesResolveResult(Error _error) : base(_error)
	{
		SavedGames = new List<GK_SavedGame>();
	}

	public List<GK_SavedGame> SavedGames { get; private set; }
}

public class GK_SaveDataLoaded : Result
{
	public GK_SaveDataLoaded(GK_SavedGame _savedGame)
	{
		SavedGame = _savedGame;
	}

	public GK_SaveDataLoaded(GK_SavedGame _savedGame, Error _error) : base(_error)
	{
		SavedGame = _savedGame;
	}

	public GK_SavedGame SavedGame { get; private set; }
}
