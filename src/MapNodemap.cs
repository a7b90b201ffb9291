/*
 * On Awake, sets the configure flag on every MapNode below it, so each one runs Configure on its
 * next Update.
 */
using UnityEngine;

public class MapNodemap : MonoBehaviour
{
	public bool						topToBottom;
	
	void Awake()
	{
		foreach (MapNode node in GetComponentsInChildren<MapNode>())
		{
			node.configure			= true;
		}
	}

	private class NodePosition
	{
		public Vector2				position;
		public byte					priority;
		
		public NodePosition(Vector2 position, byte priority)
		{
			this.position			= position;
			this.priority			= priority;
		}
	}
}
