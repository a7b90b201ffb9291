/*
 * Sets the sprite and depth of an overlay tile (brush, prison or ice) chosen by AttachType, and
 * runs in the editor as well as in play. Awake caches the SpriteRenderer and raises a flag, and
 * the first Update then loads the sprite from Resources and sets local z to .25 for brush or -.25
 * for prison and ice. Start also gives brush tiles sorting order -1. Prison tiles keep searching
 * for the board slot at their local position and mark it imprisoned. Destroying a tile reports it
 * to BoardOverlayer.Main.
 */
using UnityEngine;

/*This script determines the path and sprite of the AttachedTile it's attached to */
[ExecuteInEditMode]
public class AttachTile : MonoBehaviour {
	
	public enum Type {
		Brush,
		Prison,
		Ice
	}
	
	public Type AttachType;
	private Type mType;
	
	private M3Slot mHostSlot;
	
	public M3Slot HostSlot{
		get{ return mHostSlot; }
		set{ mHostSlot = value; }
	}
	
	private GameObject mHostTile;
	public GameObject HostTile{
		get{ return mHostTile; }
		set{ mHostTile = value; }
	}
	private SpriteRenderer mSprite;
	/// <summary>
	/// Raised in Awake so that SetupSlot runs once, on the first Update after Start. It is cleared
	/// before the call, so a later Update does not repeat it.
	/// </summary>
	bool setupSlot = false;
	void Awake () {
		if(mSprite == null){
			mSprite = gameObject.GetComponent<SpriteRenderer>();
		}
		setupSlot = true;
	}
	
	void OnDestroy () {
		BoardOverlayer.Main.AttachTileDestroyed(this);
	}
	
	void Start () {
		if (AttachType == Type.Brush) {
			mSprite.sortingOrder = -1;
		}
	}
	
	public void SetupSlot(){
		if (AttachType == Type.Brush) {
			mSprite.sprite = Resources.Load("Art/brush_1",typeof(Sprite)) as Sprite;
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y, .25f);
		} else if (AttachType == Type.Prison) {
			mSprite.sprite = Resources.Load("Art/fence",typeof(Sprite)) as Sprite;
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y, -.25f);
		} else if (AttachType == Type.Ice) {
			mSprite.sprite = Resources.Load("Art/ice_tile",typeof(Sprite)) as Sprite;
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y, -.25f);
		}
	}

	void Update () {
		if (setupSlot) {
			setupSlot = false;
			SetupSlot();
		}

		// Retried every frame while FindSlotAtPosition returns null. Once a slot is stored, the
		// lookup stops and the affliction is set only that once.
		if (AttachType == Type.Prison && mHostSlot == null) {
			M3Slot slot = M3Board.Main.FindSlotAtPosition(transform.localPosition);
			if(slot != null)
			{
				mHostSlot = slot;
				mHostSlot.AfflictionStatus = M3Slot.Affliction.Imprisoned;
			}
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("[AttachTile: Type={0}, Position={1}]", AttachType, transform.localPosition);
	}
}
