using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// Base of the playfield nodes (cities and barriers): stats, node UI and selection highlight.
	/// Nodes are spawned from ObjectManager.NodePool and go back to it in Destroy().
	/// </summary>
	public class Node : MonoBehaviour
	{
		public Renderer         SelectionRenderer;                                  // highlight, shown while selected or marked
		public bool             Ready               { get; set; }                   // set by Playfield.SetNodeReady
		public NodeData         Data                { get; private set; }
		public NodeUI           NodeUI              { get; private set; }
		public Vector3          Position            { get { return transform.position; } }

		protected bool          m_selected;

		protected virtual void Awake()
		{
			Data    = GetComponent<NodeData>();
			NodeUI  = GetComponentInChildren<NodeUI>();
			NodeUI.Init(this);
		}

		//-------------------------------------------------------------------------------------------
		// selects or deselects the node with the default highlight.
		//
		public void Select(bool _select)
		{
			Select(_select, Color.white);
		}

		//-------------------------------------------------------------------------------------------
		// selects or deselects the node with a highlight color.
		//
		public void Select(bool _select, Color _color)
		{
			m_selected = _select;
			ShowHighlight(_select, _color);
		}

		//-------------------------------------------------------------------------------------------
		// returns the node to its pool. The playfield lists are not touched.
		//
		public virtual void Destroy()
		{
			Select(false);
			Ready = false;
			Game.Instance.Playfield.ObjectManager.NodePool.Despawn(transform);
		}

		//-------------------------------------------------------------------------------------------
		// shows or hides the highlight.
		//
		protected void ShowHighlight(bool _show, Color _color)
		{
			if (SelectionRenderer == null)
			{
				return;
			}

			SelectionRenderer.gameObject.SetActive(_show);
			SelectionRenderer.material.color = _color;
		}
	}
}
