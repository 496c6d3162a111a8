// Stands in for the Google Play Games plugin's saved-game enums.
namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadNetworkOnly
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
		UseOriginal
	}

	public enum SavedGameRequestStatus
	{
		Success = 1,
		AuthenticationError = -3,
		BadInputError = -4
	}
}
