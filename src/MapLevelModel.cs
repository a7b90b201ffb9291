/*
 * Holds a level ID and whether that level is unlocked.
 */
using UnityEngine;

public class MapLevelModel
{
	public int							levelID;
	public bool							Unlocked						{ get { return mUnlocked; } set { mUnlocked = value; } }
	private bool						mUnlocked;
}
