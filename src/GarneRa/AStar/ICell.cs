using System;
using GarneRa;

namespace GarneRa.AStar {
	public interface ICell {
		/// <summary>
		/// This is a uint, so a cell type can never be negative.
		/// </summary>
		uint Type { get; set; }
		float Cost { get; set; }

		/// <summary>
		/// Returns true if the cell is walkable otherwise returns false.
		/// </summary>
		/// <remarks>This information cannot be relied on to be completely accurate! Its primary use is for simple 
		/// things like the A* algorithm to determine if it is valid to move through this cell. Real 
		/// collision detection should be done at the object/ai level.</remarks>
		/// <param name="_fromCell">Cell we're coming from. This is important since a wall may exist between
		/// _fromCell and this cell so it may not passible</param>
		bool IsWalkable(ICell _fromCell);
		bool IsValidTarget();
		/// <summary>
		/// X and Y are signed and settable, so this contract does not rule out negative
		/// coordinates.
		/// </summary>
		int X { get; set; }
		int Y { get; set; }
	}

	public interface IIndexedObject {
		int Index { get; set; }
	}
}
