/*
 * Scrolls the world map horizontally from finger input. Fingers that go down on the board collider
 * are tracked. While any are held, Update averages their frame deltas, scales them to a 960-unit
 * reference height and moves the map by the X part, adding to the drag distance. After release the
 * velocity decays, and past an edge an opposing push grows until the map snaps to a valid
 * position. LateUpdate clears the drag distance after a finger lifts, and map nodes read it to
 * tell taps from drags.
 */
using UnityEngine;

public class MapBoardInput : MonoBehaviour
{
	private const float				EDGE_THRESHOLD					= 0.5f;
	/// <summary>
	/// On an edge frame where the push is below EDGE_SNAPBACK_MIN it restarts at
	/// EDGE_SNAPBACK_INITIAL, then grows 30% per frame: 0.5, 0.65, 0.845.
	/// </summary>
	private const float				EDGE_SNAPBACK_MIN				= 0.2f;
	private const float				EDGE_SNAPBACK_INITIAL			= 0.5f;
	/// <summary>
	/// MapNode ignores a tap once the drag distance reaches this many reference units.
	/// </summary>
	public const float				NODE_DRAG_THRESHOLD				= 20f;
	
	/// <summary>
	/// Assigned in Awake, so it refers to whichever instance woke last.
	/// </summary>
	private static MapBoardInput	mTouchPanel						= null;
	public static MapBoardInput		TouchPanel						{ get { return mTouchPanel; } }

	public float					topLimit;
	public float					leftLimit;
	public float					bottomLimit;
	public float					rightLimit;
	
	public float					tapDuration						= 0.25f;
	public float					minimumScale					= 0.25f;
	public float					maximumScale					= 1.5f;

	public Collider					boardCollider;
	public Collider[]				interactiveColliders			= null;
	
	public WorldMap					worldMap;
	
	/// <summary>
	/// Converts screen pixels to the 960-unit reference height; a 1920-pixel-tall screen gives 0.5.
	/// </summary>
	private float					mScreenHeightFactor				= 960f / Screen.height;
	/// <summary>
	/// Screen width in reference units; a 1080x1920 screen gives 540.
	/// </summary>
	private float					mAdjustedScreenWidth			= (float)Screen.width / Screen.height * 960f;
	private BetterList<FingerGestures.Finger>	mFingerList;
	private bool					mIsPinching						= false;
	private float					mInitialScale;
	private float					mInitialPinchDistance;
	private TweenPosition			positionTweener;
	private TweenScale				scaleTweener;
	private Vector2					residualVelocity				= new Vector2(0, 0);
	private Vector2					oppositeVelocity				= new Vector2(0, 0);
	
	private bool					mTouchingMap					= false;
	private bool					mDisableTouch					= false;
	private float					mMapDragDistance				= 0;
	private bool					releaseDragDistance				= false;

	public bool DisableTouch
	{
		get { return mDisableTouch; }
		set { mDisableTouch = value; }
	}
	
	public float MapDragDistance
	{
		get { return mMapDragDistance; }
		set { mMapDragDistance = value; }
	}

	private void Awake()
	{
		mTouchPanel	= this;
	}
	
	private void Start()
	{
		mFingerList						= new BetterList<FingerGestures.Finger>();
		positionTweener					= gameObject.AddComponent<TweenPosition>();
		positionTweener.enabled			= false;
		positionTweener.duration		= 0.25f;
		positionTweener.method			= UITweener.Method.EaseInOut;
		scaleTweener					= gameObject.AddComponent<TweenScale>();
		scaleTweener.enabled			= false;
		scaleTweener.duration			= 0.25f;
		scaleTweener.method				= UITweener.Method.EaseInOut;
	}

	private void Update()
	{
		if (DisableTouch)
			return;

		if (mFingerList.size > 0)
		{
		    Vector2	averageDelta	= new Vector2(0f, 0f);
			for (int i = 0; i < mFingerList.size; i++)
			{
				FingerGestures.Finger	finger		= mFingerList[i];

				// Fingers still at their start position add nothing but still count in the
				// divisor: one still finger and one moved by 10 gives 5.
				if (finger.StartPosition != finger.Position)
				{
					averageDelta	+= finger.DeltaPosition;
				}
			}
			
			averageDelta				/= mFingerList.size;	
			averageDelta				*= mScreenHeightFactor;
			
			// Kept so the map keeps gliding after all fingers lift.
			residualVelocity			= averageDelta;
			oppositeVelocity			= new Vector2(0, 0);

			// Past the hard edge, dragging no longer moves the map or adds to the drag distance.
			if (!(worldMap.HardEdge(EDGE_THRESHOLD)))
			{
				Vector3	position				= worldMap.transform.localPosition + new Vector3(averageDelta.x, 0f, 0f);
				worldMap.transform.localPosition	= Translate(position);
				mMapDragDistance					+= Mathf.Abs(averageDelta.x);
			}
		}
		else
		{
			// Momentum loses 40% per frame, so 10 becomes 6, then 3.6.
			residualVelocity						= new Vector2(residualVelocity.x * 0.6f, residualVelocity.y * 0.6f);
			// While past an edge, momentum is halved again, for a total factor of 0.3 per frame,
			// and the opposing push grows.
			if (worldMap.ShouldEdgeBounce() != 0)
			{
				if (oppositeVelocity.x < EDGE_SNAPBACK_MIN)
				{
					oppositeVelocity				= new Vector2(EDGE_SNAPBACK_INITIAL, 0);
				}
				
				residualVelocity						= new Vector2(residualVelocity.x * 0.5f, residualVelocity.y * 0.5f);
				oppositeVelocity						= new Vector2(oppositeVelocity.x * 1.3f, oppositeVelocity.y * 1.3f);
			}
			
			Vector3	moveTo						= new Vector3(0, 0, 0);
			// The sign of ShouldEdgeBounce picks the side: a negative value subtracts the push and
			// a positive value adds it. Once the proposed position is no longer past an edge,
			// SnapScreenPosition replaces it and both velocities stop.
			if (worldMap.ShouldEdgeBounce() < 0)
			{
				moveTo						= worldMap.transform.localPosition + new Vector3(residualVelocity.x, 0f, 0f) - new Vector3(oppositeVelocity.x, 0f, 0f);

				if (worldMap.ShouldEdgeBounce(moveTo) == 0)
				{
					moveTo						= worldMap.SnapScreenPosition();
					residualVelocity			= new Vector2(0, 0);
					oppositeVelocity			= new Vector2(0, 0);
				}
			}
			else if (worldMap.ShouldEdgeBounce() > 0)
			{
				moveTo						= worldMap.transform.localPosition + new Vector3(residualVelocity.x, 0f, 0f) + new Vector3(oppositeVelocity.x, 0f, 0f);

				if (worldMap.ShouldEdgeBounce(moveTo) == 0)
				{
					moveTo						= worldMap.SnapScreenPosition();
					residualVelocity			= new Vector2(0, 0);
					oppositeVelocity			= new Vector2(0, 0);
				}
			}
			else
			{
				moveTo						= worldMap.transform.localPosition + new Vector3(residualVelocity.x, 0f, 0f);
			}
			
			// Every move goes through Translate, so the map stays inside ClampPosition's bounds.
			worldMap.transform.localPosition		= Translate(moveTo);
		}
	}
	
	private void LateUpdate()
	{
		// The reset waits until LateUpdate, so code that runs later in the frame of the finger-up
		// can still read the drag distance.
		if (releaseDragDistance)
		{
			mMapDragDistance		= 0;
			releaseDragDistance		= false;
		}
	}

	private void OnFingerDown(FingerDownEvent e)
	{
		// mTouchingMap records whether the most recent touch started on the board.
		if (CheckTouch(e.Finger.Position))
		{
			mFingerList.Add(e.Finger);
			mTouchingMap	= true;
		}
		else
		{
			mTouchingMap	= false;
		}
	}
	
	private void OnFingerUp(FingerUpEvent e)
	{
		for (int i = 0; i < mFingerList.size && i < 2; i++)
		{
			if (mFingerList[i] == e.Finger)
				mIsPinching	= false;
		}
		
		mFingerList.Remove(e.Finger);
		releaseDragDistance	= true;
	}

	private void OnFingerMove(FingerMotionEvent e)
	{
		Vector2	delta	= GetDragDistance(e.Finger.StartPosition, e.Finger.Position);
	}

	private Vector2 GetDragDirection(Vector2 startPosition, Vector2 endPosition)
	{
		Vector2	delta	= endPosition - startPosition;
		return (Vector2.right * delta.x / Mathf.Abs(delta.x));
	}

	private Vector2 GetDragDistance(Vector2 startPosition, Vector2 endPosition)
	{
		return endPosition - startPosition;
	}

	private void OnTap(TapGesture gesture)
	{
		if (mTouchingMap)
		{
			Ray         raycast     = Camera.main.ScreenPointToRay(gesture.Position);
			RaycastHit  hit;
			if (Physics.Raycast(raycast, out hit))
			{
			}
		}
	}
	
	/// <summary>
	/// Only the first collider hit counts, so a touch on another collider in front of the board is
	/// not tracked.
	/// </summary>
	private bool CheckTouch(Vector2 fingerPos)
	{
		Ray			raycast		= Camera.main.ScreenPointToRay(fingerPos);
		RaycastHit	hit;
		if (Physics.Raycast(raycast, out hit))
		{
			return CheckHitAgainstBoard(hit);
		}
		
		return false;
	}
	
	private bool CheckHitAgainstBoard(RaycastHit hit)
	{
		return hit.collider == boardCollider;
	}

	private Vector3 Translate(Vector3 position)
	{
		return ClampPosition(position);
	}

	private Vector3 ClampPosition(Vector3 position)
	{
		Vector3	Size;
		// While a scale tween runs, its target scale sets the bounds, so clamping matches the
		// scale the board is heading to.
		if (scaleTweener.enabled)
			Size	= boardCollider.transform.localScale * scaleTweener.to.x;
		else
			Size	= boardCollider.transform.localScale * transform.localScale.x;
		
		// Example: a board X scale of 1280, a map scale of 1, a screen width of 540 and zero
		// limits clamp X to [-370, 370].
		float	minX	= -Size.x * 0.5f + mAdjustedScreenWidth * 0.5f - rightLimit;
		float	maxX	= Size.x * 0.5f - mAdjustedScreenWidth * 0.5f + leftLimit;
		// 480 is half the 960 reference height; the limit fields widen or narrow the range.
		float	minY	= -Size.y * 0.5f + 480f - topLimit;
		float	maxY	= Size.y * 0.5f - 480f + bottomLimit;

		position.x		= Mathf.Clamp(position.x, minX, maxX);
		position.y		= Mathf.Clamp(position.y, minY, maxY);

		return position;
	}
	
	/// <summary>
	/// Tweens from the current position over 0.25 s with ease-in-out, as set in Start.
	/// </summary>
	private void TweenTranslation(Vector3 position, bool ignoreClamp = false)
	{
		if (!ignoreClamp)
			position						= ClampPosition(position);
		
		positionTweener.from				= transform.localPosition;
		positionTweener.to					= position;
		positionTweener.Reset();
		positionTweener.enabled				= true;
	}

	public void Focus(Vector3 position, bool ignoreClamp = false)
	{
		// Negating the point and multiplying by the current scale puts that local point at the
		// parent's origin.
		position							= new Vector3(-position.x * transform.localScale.x, -position.y * transform.localScale.y, transform.localPosition.z);
		TweenTranslation(position, ignoreClamp);
	}

	private Vector3 CalculateSlotPosition(GameObject slotObject)
	{
		return new Vector3(slotObject.transform.localPosition.x, slotObject.transform.localPosition.y, slotObject.transform.localPosition.z);
	}
}
