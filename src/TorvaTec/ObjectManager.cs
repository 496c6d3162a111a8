using PathologicalGames;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Scene references for the playfield's pooled objects and the standard node values.
	/// </summary>
	public class ObjectManager : MonoBehaviour
	{
		public SpawnPool    LineDataPool;           // pool of "LineData"
		public SpawnPool    NodePool;               // pool of "City" and "Barrier"
		public NodeData     StandardNodeData;       // the standard values the level editor compares with
	}
}
