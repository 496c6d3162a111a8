/// <summary>
/// Identifiers for Google Play Games Services, grouped by prefix: achievement_, event_, quest_ and
/// leaderboard_. Field order carries no meaning. Because each field is const, its value is copied
/// into calling code at compile time. A changed identifier therefore takes effect only in code
/// rebuilt after the change. The comment after each field is its display title.
/// </summary>
public static class GooglePlayResources
{
	/// <summary>
	/// Each of the ten planets has an event_&lt;planet&gt;_prime_conquered entry and a matching
	/// quest_conquer_&lt;planet&gt; entry. When adding a planet, add both so the event and quest
	/// sets stay paired.
	/// </summary>
	public const string event_ranii_prime_conquered = "<google-play-id:event_ranii_prime_conquered>"; //Ranii Prime conquered.
	/// <summary>
	/// Tiered achievements share a base name with _bronze, _silver or _gold appended. Each tier is
	/// its own identifier with its own value.
	/// </summary>
	public const string achievement_galaxy_ruler_silver = "<google-play-id:achievement_galaxy_ruler_silver>"; //Galaxy Ruler Silver
	public const string event_rigel_prime_conquered = "<google-play-id:event_rigel_prime_conquered>"; //Rigel Prime conquered.
	public const string quest_conquer_antares = "<google-play-id:quest_conquer_antares>"; //Conquer Antares.
	public const string quest_conquer_shahar = "<google-play-id:quest_conquer_shahar>"; //Conquer Shahar.
	public const string quest_conquer_ranii = "<google-play-id:quest_conquer_ranii>"; //Conquer Ranii.
	public const string achievement_a_good_start = "<google-play-id:achievement_a_good_start>"; //A good start
	public const string event_solarii_prime_conquered = "<google-play-id:event_solarii_prime_conquered>"; //Solarii Prime conquered.
	public const string event_shahar_prime_conquered = "<google-play-id:event_shahar_prime_conquered>"; //Shahar Prime conquered.
	public const string achievement_resource_collector_silver = "<google-play-id:achievement_resource_collector_silver>"; //Resource Collector Silver
	public const string quest_conquer_dari = "<google-play-id:quest_conquer_dari>"; //Conquer Dari.
	public const string event_sigma_prime_conquered = "<google-play-id:event_sigma_prime_conquered>"; //Sigma Prime conquered.
	public const string achievement_galaxy_ruler_gold = "<google-play-id:achievement_galaxy_ruler_gold>"; //Galaxy Ruler Gold
	public const string achievement_prime_collector_silver = "<google-play-id:achievement_prime_collector_silver>"; //Prime Collector Silver
	public const string achievement_medal_collector_silver = "<google-play-id:achievement_medal_collector_silver>"; //Medal Collector Silver
	public const string achievement_resource_collector_gold = "<google-play-id:achievement_resource_collector_gold>"; //Resource Collector Gold
	public const string achievement_the_patient_player_silver = "<google-play-id:achievement_the_patient_player_silver>"; //The Patient Player Silver
	public const string quest_conquer_tian = "<google-play-id:quest_conquer_tian>"; //Conquer Tian.
	public const string event_xena_prime_conquered = "<google-play-id:event_xena_prime_conquered>"; //Xena Prime conquered.
	public const string achievement_neowars_hero = "<google-play-id:achievement_neowars_hero>"; //NEOWARS Hero
	public const string achievement_gear_specialist_silver = "<google-play-id:achievement_gear_specialist_silver>"; //Gear Specialist Silver
	public const string quest_conquer_solarii = "<google-play-id:quest_conquer_solarii>"; //Conquer Solarii.
	public const string achievement_prime_collector_bronze = "<google-play-id:achievement_prime_collector_bronze>"; //Prime Collector Bronze
	public const string achievement_medal_collector_bronze = "<google-play-id:achievement_medal_collector_bronze>"; //Medal Collector Bronze
	public const string achievement_the_patient_player_gold = "<google-play-id:achievement_the_patient_player_gold>"; //The Patient Player Gold
	public const string achievement_resource_collector_bronze = "<google-play-id:achievement_resource_collector_bronze>"; //Resource Collector Bronze
	public const string event_velo_prime_conquered = "<google-play-id:event_velo_prime_conquered>"; //Velo Prime conquered.
	public const string achievement_indiegames_supporter_silver = "<google-play-id:achievement_indiegames_supporter_silver>"; //Indiegames Supporter Silver
	public const string event_antares_prime_conquered = "<google-play-id:event_antares_prime_conquered>"; //Antares Prime conquered.
	/// <summary>
	/// The field name and its title differ. Code refers to the field, and the service matches on
	/// the string value, not on the title.
	/// </summary>
	public const string achievement_lefthanded = "<google-play-id:achievement_lefthanded>"; //The left-handed parakeet
	public const string quest_conquer_sigma = "<google-play-id:quest_conquer_sigma>"; //Conquer Sigma.
	public const string achievement_prime_collector_gold = "<google-play-id:achievement_prime_collector_gold>"; //Prime Collector Gold
	/// <summary>
	/// This is the only leaderboard identifier here; the other entries are achievements, events and
	/// quests.
	/// </summary>
	public const string leaderboard_medals = "<google-play-id:leaderboard_medals>"; //Medals
	public const string achievement_the_patient_player_bronze = "<google-play-id:achievement_the_patient_player_bronze>"; //The Patient Player Bronze
	public const string event_dari_prime_conquered = "<google-play-id:event_dari_prime_conquered>"; //Dari Prime conquered.
	public const string achievement_indiegames_supporter_bronze = "<google-play-id:achievement_indiegames_supporter_bronze>"; //Indiegames Supporter Bronze
	public const string quest_conquer_rigel = "<google-play-id:quest_conquer_rigel>"; //Conquer Rigel.
	public const string achievement_gear_specialist_bronze = "<google-play-id:achievement_gear_specialist_bronze>"; //Gear Specialist Bronze
	public const string quest_conquer_velo = "<google-play-id:quest_conquer_velo>"; //Conquer Velo.
	public const string achievement_gear_specialist_gold = "<google-play-id:achievement_gear_specialist_gold>"; //Gear Specialist Gold
	public const string achievement_medal_collector_gold = "<google-play-id:achievement_medal_collector_gold>"; //Medal Collector Gold
	public const string achievement_indiegames_supporter_gold = "<google-play-id:achievement_indiegames_supporter_gold>"; //Indiegames Supporter Gold
	public const string quest_conquer_xena = "<google-play-id:quest_conquer_xena>"; //Conquer Xena.
	public const string event_tian_prime_conquered = "<google-play-id:event_tian_prime_conquered>"; //Tian Prime conquered.
}
