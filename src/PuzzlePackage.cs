/*
 * Describes a level package and loads its puzzle prefabs, map textures and map pages. Each loader
 * checks isAssetBundle: when it is set, assets come from the attached assetBundle; otherwise they
 * come from Resources under a path that starts with this object's name. Levels are found by
 * 1-based number or by name.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class PuzzlePackage : MonoBehaviour
{
	public string version;
	public string expiration;
	
	// thumbnail displayed by the event package page
	public Sprite icon;
	
	// primary map
	public int numMapPages;
	
	// levels
	public PuzzleData[] PuzzleDataList;

	// for remote package management
	[System.NonSerialized]
	public bool isAssetBundle;

	[System.NonSerialized]
	public AssetBundle assetBundle;

	public PuzzleData GetLevelData( int level )
	{
		// Levels are numbered from 1, so level 3 reads PuzzleDataList[2]. A number above the list
		// length returns null.
		if ( level > PuzzleDataList.Length )
			return null;
		
		return PuzzleDataList[ level - 1 ];
	}

	public int GetLevelIndex( string tag )
	{
		int index = -1;
		for ( int i = 0; i < PuzzleDataList.Length; ++i )
		{
			// The loop does not stop at a match, so with duplicate names the last index wins; -1
			// means no match.
			if ( PuzzleDataList[ i ].Name == tag )
				index = i;
		}

		return index;
	}

	// each puzzle inside the DLC package can be downloaded as an AssetBundle
	public Puzzle GetPuzzle( int level )
	{
		return GetPuzzle( GetLevelData( level ) );
	}

	public Puzzle GetPuzzle( PuzzleData data )
	{
		GameObject puzzleGO = null;
		// With isAssetBundle set, the prefab is looked up in the bundle by level name alone;
		// otherwise it is looked up under Resources at <object name>/Puzzles/<level name>.
		if ( isAssetBundle )
		{
			puzzleGO = (GameObject)assetBundle.Load( data.Name, typeof( GameObject ) );
		}
		else
		{
			// get vanilla puzzle
			puzzleGO = Resources.Load<GameObject>( name + "/Puzzles/" + data.Name );
		}

		return puzzleGO != null ? puzzleGO.GetComponent<Puzzle>() : null;
	}

	public Texture GetMapTexture( int id )
	{
		if ( isAssetBundle )
		{
			return (Texture)assetBundle.Load( "chapter" + id.ToString(), typeof( Texture ) );
		}
		
		return Resources.Load<Texture>( name + "/Map/Textures/chapter" + id.ToString() );
	}

	public MapPage GetMapPage( int id )
	{
		GameObject mapPageGO = null;
		if ( isAssetBundle )
		{
			mapPageGO = (GameObject)assetBundle.Load( "Map " + id.ToString(), typeof( GameObject ) );
		}
		else
		{
			mapPageGO = Resources.Load<GameObject>( name + "/Map/Pages/Map " + id.ToString() );
		}

		return mapPageGO != null ? mapPageGO.GetComponent<MapPage>() : null;
	}

	public System.DateTime GetExpirationDate()
	{
		System.DateTime expirationDate;
		// An empty or unparseable expiration yields DateTime.MaxValue, so such a package never
		// counts as expired.
		if ( System.DateTime.TryParse( expiration, out expirationDate ) )
			return expirationDate;
			
		return System.DateTime.MaxValue;
	}

	public bool HasExpired
	{
		get { return GetExpirationDate().ToUniversalTime() < System.DateTime.UtcNow; }
	}
}
