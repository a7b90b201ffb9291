/*
 * Holds inspector-editable display text and sticker art paths for crisis card types, plus names
 * and descriptions for three powerup tokens. Main reaches the instance by loading the M3GameData
 * resource.
 */
using UnityEngine;

public class M3GameData : MonoBehaviour
{
	// crisis card highlights
	// set values that represent the default to whatever is said in the GD doc

	public string stickerTitleBoss = "Kill the Boss!";	
	public string stickerTitleTime = "Time Limit!";
	
	public string stickerTitleScavenge = "Scavenge!";
	
	public string stickerTitleClearSlime = "Clean Slime!";
	/// <summary>
	/// The brick, fence, crate and vault titles start with the same text as the slime title, so
	/// each must be edited separately to differ.
	/// </summary>
	public string stickerTitleClearBrick = "Clean Slime!";
	public string stickerTitleClearFence = "Clean Slime!";
	public string stickerTitleClearCrate = "Clean Slime!";
	public string stickerTitleClearVault = "Clean Slime!";
	
	public string stickerTitleClearFire = "Put out the Fire!";
	/// <summary>
	/// Ice shares the fire title by default, and the ice art likewise shares the fire art path.
	/// </summary>
	public string stickerTitleClearIce = "Put out the Fire!";

	public string stickerTitleScore = "Score Points!";	
	public string stickerTitleKill = "Kill Zombies!";
	
	public string stickerTitleRescue = "Rescue!";
	public string stickerTitleProtect = "Protect!";
	

	public string stickerArtBoss = "Stickers/boss";

	public string stickerArtTime = "Stickers/time";

	public string stickerArtScavenge = "Stickers/scavenge";

	public string stickerArtClearSlime = "Stickers/clean";
	public string stickerArtClearBrick = "Stickers/clean";
	public string stickerArtClearFence = "Stickers/clean";
	public string stickerArtClearCrate = "Stickers/clean";
	public string stickerArtClearVault = "Stickers/clean";

	public string stickerArtClearFire = "Stickers/fire";
	public string stickerArtClearIce = "Stickers/fire";

	public string stickerArtScore = "Stickers/score";

	public string stickerArtKill = "Stickers/kill";

	public string stickerArtRescue = "Stickers/rescue";

	public string stickerArtProtect = "Stickers/protect";


	// powerup tokens
	// set this to contain the powerup names, descriptions, prices, and image assets

	public string powerupHammerTitle = "Sniper Shot";
	public string powerupGrenadeTitle = "Grenade";
	public string powerupBodyguardTitle = "Bodyguard";
	public string powerupHammerDescription = "Pick any tile on the board to clear it.";
	public string powerupGrenadeDescription = "Upgrades a tile into a Grenade.";
	public string powerupBodyguardDescription = "Deploys a bodyguard to shoot zombies!";

	public static M3GameData Main
	{
		get
		{
			// Each read calls Resources.Load again and nothing is cached here. If no resource by
			// that name exists, Resources.Load returns null.
			return Resources.Load<M3GameData>( "M3GameData" );
		}
	}
}
