/*
 * Describes one level of a PuzzlePackage: its number, name, hidden flag and star goals. Package
 * and StarGoals are kept out of the inspector.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PuzzleData
{
	// serialized by package
	[HideInInspector]
	public PuzzlePackage Package;

	public int Level;
	public string Name;

	[HideInInspector]
	public int[] StarGoals;

	public bool Hidden;

	public PuzzleData( PuzzlePackage package )
	{
		Package = package;
		StarGoals = new Int32[ 3 ];
	}
}
