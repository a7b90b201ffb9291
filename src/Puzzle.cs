using UnityEngine;

/// <summary>
/// A level's puzzle: the card (objectives, limits, spawns) and the board layout the level brings.
/// The active puzzle registers itself as Main; M3Board lays itself out from it.
///
/// layout: rows top to bottom, one character per slot; every row has the same length.
///   ' ' or '_'  inactive slot (a hole in the board)
///   '.'         random basic gem (from availableTypes, never a ready-made line)
///   basic gems: 'a' Ammo, 'r' Armor, 'f' Food, 'g' Gas, 'w' Water, 'o' Wood
///   specials (on a random basic colour): 'G' Gold (line), 'P' Platinum (5x5 blast),
///               'S' Super (colour bomb), 'H' Ghost (3x3 blast), 'M' Ammo, 'C' Crucible
///               (party zombie), 'I' Ingredient (survivor to rescue), 'T' Protector (bodyguard),
///               'V' VIP (survivor to protect)
///   zombies:    'z' Walker, 'l' Limping, 'k' Armored, 'x' Fire, 'q' Frost
///   conflicts:  '^' fire, '+' wound, '!' bleed, '#' crate, '%' debris (brick), '=' vault
///   bosses:     'B' Zombie, 'Y' Icy, 'D' Drake, 'N' Stone, 'E' Grampa
/// M3Board.Dump prints the board in the same legend, with '_' for holes and '-' for a cleared
/// cell waiting for its refill.
///
/// overlay (optional; same size as layout, or empty): attach tiles on the slots.
///   '.' or ' '  none
///   'i' ice (over the gem), 'b' brush / slime (under it), 'p' or 'f' prison / fence
///
/// availableTypes: the basic types of '.' and of refills; empty means all but Gas.
/// A TutorialInfo on the same object gives the tutorial steps.
/// </summary>
public class Puzzle : MonoBehaviour
{
	public static Puzzle Main;

	public PuzzleCard Card;

	public string[] layout = new string[0];
	public string[] overlay = new string[0];

	public M3Slot.BasicSlotType[] availableTypes = new M3Slot.BasicSlotType[0];

	void Awake()
	{
		Main = this;
		if (Card == null)
		{
			Card = GetComponent<PuzzleCard>();
		}
	}

	/// <summary>
	/// The level has started once the board is laid out from it: the HUD takes its card, limits
	/// and objectives.
	/// </summary>
	void Start()
	{
		if (ObjectiveController.Main != null)
		{
			ObjectiveController.Main.LoadLevel();
		}
	}

	/// <summary>
	/// Brings the level being played (SceneManager's package and level) into the scene; the clone
	/// becomes Main. Null when no level is chosen or the package lacks its puzzle.
	/// </summary>
	public static Puzzle Open()
	{
		SceneManager scenes = SingletonMonoBehaviour<SceneManager>.Instance;
		if (scenes == null || scenes.CurrentLevelData == null || scenes.CurrentPackage == null)
		{
			return null;
		}
		Puzzle prefab = scenes.CurrentPackage.GetPuzzle(scenes.CurrentLevelData);
		return prefab != null ? ((GameObject)Instantiate(prefab.gameObject)).GetComponent<Puzzle>() : null;
	}

	void OnDestroy()
	{
		if (Main == this)
		{
			Main = null;
		}
	}

	public int Width
	{
		get { return layout.Length > 0 ? layout[0].Length : 0; }
	}

	public int Height
	{
		get { return layout.Length; }
	}

	/// <summary>The layout character at column x, row y (row 0 is the top); ' ' outside.</summary>
	public char LayoutAt(int x, int y)
	{
		if (y < 0 || y >= layout.Length || x < 0 || x >= layout[y].Length)
		{
			return ' ';
		}
		return layout[y][x];
	}

	/// <summary>The overlay character at column x, row y (row 0 is the top); '.' when none.</summary>
	public char OverlayAt(int x, int y)
	{
		if (overlay == null || y < 0 || y >= overlay.Length || x < 0 || x >= overlay[y].Length)
		{
			return '.';
		}
		return overlay[y][x];
	}
}
