using UnityEngine;

/// <summary>
/// Turns a finger on the board into board input: a touch on a slot sends OnStartInput(slot) to the
/// board, and a swipe from it sends OnSlotInput(M3InputInfo) with the slot and the swipe direction
/// (Vector2.up is towards the top row). With a power-up picked, only the touch is sent.
/// </summary>
public class M3Input : MonoBehaviour
{
	public class M3InputInfo
	{
		public M3Slot targetSlot;
		public Vector2 inputDirection;
	}

	/// <summary>
	/// The host's finger: a swipe on the slot at column x, row y (row 0 at the top) in direction
	/// "up", "down", "left" or "right". Returns false when there is no board, no such slot or no
	/// such direction.
	/// </summary>
	public static bool Swipe(int x, int y, string direction)
	{
		Vector2 dir;
		switch ((direction ?? string.Empty).ToLower())
		{
			case "up": dir = Vector2.up; break;
			case "down": dir = -Vector2.up; break;
			case "left": dir = -Vector2.right; break;
			case "right": dir = Vector2.right; break;
			default: return false;
		}
		return Swipe(x, y, dir);
	}

	public static bool Swipe(int x, int y, Vector2 direction)
	{
		M3Board board = M3Board.Main;
		if (board == null)
		{
			return false;
		}
		M3Slot slot = board.GetSlot(x, y);
		if (slot == null)
		{
			return false;
		}
		board.gameObject.SendMessage("OnStartInput", slot, SendMessageOptions.DontRequireReceiver);
		// With a power-up picked, the touch itself was the input.
		if (board.PowerUpMode != M3Board.PowerUp.None)
		{
			return true;
		}
		M3InputInfo info = new M3InputInfo();
		info.targetSlot = slot;
		info.inputDirection = direction;
		board.gameObject.SendMessage("OnSlotInput", info, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>
	/// A tap on the slot at column x, row y (the hammer and bodyguard pick their slot this way).
	/// </summary>
	public static bool Tap(int x, int y)
	{
		M3Board board = M3Board.Main;
		M3Slot slot = board != null ? board.GetSlot(x, y) : null;
		if (slot == null)
		{
			return false;
		}
		board.gameObject.SendMessage("OnStartInput", slot, SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
