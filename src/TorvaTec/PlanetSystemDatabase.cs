/*
 * Loads the planet systems and planets from the Data/Planets resource in Awake and indexes each
 * list by Id in two dictionaries, which stay null until Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The planet systems and planets from Data/Planets.json, keyed by their Id.
	/// </summary>
	public class PlanetSystemDatabase : MonoBehaviour
	{
		private class PlanetFile
		{
			public List<PlanetSystemData>	Systems;
			public List<PlanetData>			Planets;
		}

		public Dictionary<int, PlanetSystemData>	SystemDatabase	{ get; private set; }
		public Dictionary<int, PlanetData>			PlanetDatabase	{ get; private set; }

		private void Awake()
		{
			var file		= JsonUtility.FromJson<PlanetFile>(Resources.Load<TextAsset>("Data/Planets").text);

			SystemDatabase	= new Dictionary<int, PlanetSystemData>();
			// Indexer assignment lets a later entry with a repeated Id replace the earlier one
			// instead of throwing.
			foreach (var system in file.Systems)
				SystemDatabase[system.Id] = system;

			PlanetDatabase	= new Dictionary<int, PlanetData>();
			foreach (var planet in file.Planets)
				PlanetDatabase[planet.Id] = planet;
		}
	}
}
