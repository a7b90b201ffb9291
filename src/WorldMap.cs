/*
 * Scrolls a horizontal world map built from the pages of the current puzzle package and keeps only
 * the pages near the current one instantiated and enabled. Start sets the page width from the UI
 * root height, places the root on the saved page and sets plantMarker, so LateUpdate positions the
 * player marker once and centres the view. Update derives the current page from the root's
 * negative x offset and calls GoToPage when the page changes. The edge helpers compare that offset
 * with limits built from the page width and the screen width. ShiftPage tweens the root; OnShifted
 * clears isAnimating and refreshes the pages.
 */
using UnityEngine;
using System.Collections;
using GoogleMobileAds.Api;

public class WorldMap : MonoBehaviour
{
	/// <summary>
	/// Page numbers are 1-based here, while maps is indexed from 0.
	/// </summary>
	private int currentPage = 1, lastPage = 1, prevPage = 1;
	public TweenPosition rootMapTween;
	
	/// <summary>
	/// -1 means not yet read; the getter then caches the first value from SaveData, so later
	/// changes to SaveData are not seen by this instance.
	/// </summary>
	int highestLevelFinished = -1;
	public int HighestLevelFinished {
		get {
			if( highestLevelFinished == -1 ) {
				highestLevelFinished = SaveData.GetHighestLevel( package );
			}
			return highestLevelFinished;
		}
	}
	
	private PuzzlePackage package;
	public GameObject playerMarker;
	private MapPage[] maps;
	private float mapWidth;
	private bool isAnimating;
	private bool plantMarker;
	
	/// <summary>
	/// Instantiates a page lazily on its first enable and afterwards only enables or disables it,
	/// so disabled pages are kept rather than destroyed. The array is sized from numMapPages, so
	/// index must be below that.
	/// </summary>
	private void ToggleMap(int index, bool toggle) {
		if (maps == null) {
			maps = new MapPage[package.numMapPages];
		}
		if (toggle) {
			if (maps [index] == null) {
				maps [index] = NGUITools.AddChild (this.gameObject, package.GetMapPage (index).gameObject, true).GetComponent<MapPage>();
			}
			maps [index].Enable (true);
			Debug.Log ("Enabled Map Page " + index);
		} else {
			if (maps [index] != null) {
				maps [index].Enable (false);
				Debug.Log ("Disabled Map Page " + index);
			}
		}
	}
	
	private void Update(){
		// Skips all work until Start has set mapWidth.
		if(mapWidth == 0){
			return;
		}
		int page = 1;
		// The root moves left as the map scrolls right, so the negated x is the distance scrolled,
		// and each full mapWidth passed adds a page; for example, with mapWidth 640 an x of -1300
		// gives page 3.
		float gridPosition = this.transform.localPosition.x * -1f;
		for(int i = 0; i < package.numMapPages; ++i){
			if(gridPosition >= (i + 1) * mapWidth){
				++page;
			} else {
				break;
			}
		}
		currentPage = page;
		if(currentPage != prevPage){
			GoToPage(currentPage);
			prevPage = currentPage;
		}
	}
	
	private void LateUpdate(){
		// Runs once, on the first LateUpdate after Start sets the flag.
		if(plantMarker){
			plantMarker = false;
			MapNode[] nodes = this.gameObject.GetComponentsInChildren<MapNode>(true);
			
			int playerMarkerLevelFromMap = 0;
			int playerMarkerLevelToMap = 0;
			Vector3 playerMarkerLevelFromPosition = new Vector3(0, 0, 0);
			Vector3 playerMarkerLevelToPosition = new Vector3(0, 0, 0);
			
			// When the last level played equals the highest finished level, touch is disabled and
			// the nodes of that level and the next one are located so the marker can be animated
			// between them.
			if( SceneManager.Instance.LastLevelPlayed == HighestLevelFinished ) {
				MapBoardInput.TouchPanel.DisableTouch = true;
				foreach( MapNode node in nodes ) {
					if( node.levelID == SceneManager.Instance.LastLevelPlayed ) {
						playerMarkerLevelFromMap = node.MapID;
						playerMarkerLevelFromPosition = this.transform.InverseTransformPoint( node.transform.position );
					}
					if( node.levelID == ( SceneManager.Instance.LastLevelPlayed + 1 ) ) {
						playerMarkerLevelToMap = node.MapID;
						playerMarkerLevelToPosition = this.transform.InverseTransformPoint( node.transform.position );
					}
				}
			}
			MapNode lastPlayedNode = null;
			// A MapID still at 0 means the node was not found, so both nodes must be found for the
			// tween; otherwise the marker is placed without animation.
			if( playerMarkerLevelFromMap > 0 && playerMarkerLevelToMap > 0 ) {
				TweenPosition tween = playerMarker.GetComponent<TweenPosition>();
				tween.from = new Vector3( playerMarkerLevelFromPosition.x, playerMarkerLevelFromPosition.y, playerMarker.transform.localPosition.z );
				tween.to = new Vector3( playerMarkerLevelToPosition.x, playerMarkerLevelToPosition.y, playerMarker.transform.localPosition.z );
				tween.duration = 2.0f;
				tween.Reset();
				tween.Play( true );
			} else {
				// Nodes are scanned in GetComponentsInChildren order, and the last matching
				// assignment wins. With nodes for levels 1 to 10 in order and HighestLevelFinished
				// 4, nodes 2 to 4 and then node 5 set the position, leaving the marker on level 5.
				// With 10 finished there is no node 11, and the check after the loop puts the
				// marker on the highest node.
				int level = 1;
				MapNode lastNode = null;
				foreach( MapNode node in nodes ) {
					if( node.levelID == ( HighestLevelFinished + 1 ) ) {
						playerMarker.transform.position = new Vector3( node.transform.position.x, node.transform.position.y, playerMarker.transform.position.z );
					}
					
					if( node.levelID > level ) {
						level = node.levelID;
						lastNode = node;
						if( HighestLevelFinished >= level ) {
							playerMarker.transform.position = new Vector3( node.transform.position.x, node.transform.position.y, playerMarker.transform.position.z );
						}
					}	
					
					// A replayed earlier level, one that is set but is not the highest finished,
					// is remembered so the view centres on it instead of on the marker.
					if( SceneManager.Instance.LastLevelPlayed != -1 && SceneManager.Instance.LastLevelPlayed != HighestLevelFinished && node.levelID == SceneManager.Instance.LastLevelPlayed ) {
						lastPlayedNode = node;
					}
					
				}
				if( lastNode != null && HighestLevelFinished == level ) {
					playerMarker.transform.position = new Vector3( lastNode.transform.position.x, lastNode.transform.position.y, playerMarker.transform.position.z );
				}
				MapBoardInput.TouchPanel.DisableTouch = false;
			}
			
			// Centres the view by moving the root to the negative of the target's local x.
			if( lastPlayedNode == null ) {
				this.transform.localPosition = new Vector3( playerMarker.transform.localPosition.x * -1, this.transform.localPosition.y, this.transform.localPosition.z );
			} else {
				Vector3 lastPlayedNodePosition = this.transform.InverseTransformPoint( lastPlayedNode.transform.position );
				this.transform.localPosition = new Vector3( lastPlayedNodePosition.x * -1, this.transform.localPosition.y, this.transform.localPosition.z );
			}
			
		}
	}
	
	void Start(){
		UIRoot root = NGUITools.FindInParents<UIRoot>(this.gameObject);
		// The page width is two thirds of the UI root's active height; for example, a height of
		// 960 gives 640.
		mapWidth = 0.6666667f * root.activeHeight;
		package = SceneManager.Instance.CurrentPackage;
		currentPage = SaveData.CurrentMap;
		lastPage = package.numMapPages;
		GoToPage(currentPage);
		// Places the root so the saved page is at the left; for example, page 3 with width 640
		// gives x -1280. LateUpdate then recentres the view.
		this.transform.localPosition = new Vector3((currentPage - 1) * -mapWidth,0,0);
		plantMarker = true;
		
		AudioController.Main.PlayMusic("map_music");
		
		// A full-lives notification is scheduled only while lives are below the maximum.
		if(SaveData.Lives < SaveData.LIFE_MAXIMUM){
			NotificationManager.Instance.ScheduleNotification(NotificationManager.NotificationType.FullLives);
		}

		if (package.name == "Master") {
			AchievementManager.Instance.ReportScores( SaveData.GetTotalStars( package ), 
				SaveData.TotalZombiesKilled, 
				SaveData.TotalSniperShotsUsed, 
				SaveData.TotalGrenadesUsed, 
				SaveData.TotalBodyguardsUsed );    
		}
		LoggingManager.Instance.SendLogData();
		AdMobManager.Instance.ShowInterstial();
		AdMobManager.Instance.ShowBanner(AdPosition.Bottom);
	}


	private void OnApplicationPause(bool paused){
		
	}
	
	/// <summary>
	/// Enables the pages whose 0-based index lies from page-1 to page+2 and disables the rest. That
	/// is the current page, at index page-1, and the three pages after it; for example, page 3
	/// keeps indices 2 to 5.
	/// </summary>
	private void GoToPage(int page){
		for(int i = 0; i < package.numMapPages; ++i) {
			if ( (i - page) > 2 || (i - page) < -1 ) {
				ToggleMap(i, false);
			} else {
				ToggleMap(i, true);
			}
		}
	}
	
	public int ShouldEdgeBounce() {
		return ShouldEdgeBounce( this.transform.localPosition );
	}
	
	/// <summary>
	/// Returns -1 when x is above the left limit, 1 when it is below the right limit and 0
	/// otherwise. The screen width is scaled to a height of 960 units, and edge is half the amount
	/// by which a page is wider than the screen; for example, a 640x960 screen with mapWidth 640
	/// gives edge 0. The right limit lies numMapPages-3 page widths further left.
	/// </summary>
	public int ShouldEdgeBounce( Vector3 position ) {
		if(mapWidth == 0){
			return 0;
		}
		float pos = position.x;
		float screenWidth = (float)Screen.width / Screen.height * 960.0f;
		float edge = (mapWidth - screenWidth) * 0.5f;
		
		if (pos > edge) {
			return -1;
		} else if (pos < ( ( package.numMapPages - 3) * -mapWidth - edge)){
			return 1;
		}
		return 0;
	}
	
	/// <summary>
	/// Uses the same bounds as ShouldEdgeBounce, but the margin on both sides is edgeFactor page
	/// widths rather than the screen-based edge.
	/// </summary>
	public bool HardEdge( float edgeFactor ) {
		if(mapWidth == 0){
			return false;
		}
		float pos = this.transform.localPosition.x;
		return ( pos > mapWidth * edgeFactor || 
				pos < ( ( package.numMapPages - 3 ) * -mapWidth - edgeFactor * mapWidth )) ;
	}
	
	/// <summary>
	/// Returns the left limit on the first page and the right limit on any other page, matching
	/// ShouldEdgeBounce's bounds.
	/// </summary>
	public Vector3 SnapScreenPosition() {
		float screenWidth = (float)Screen.width / Screen.height * 960.0f;
		float edge = (mapWidth - screenWidth) * 0.5f;
		if( currentPage == 1 ) {
			return new Vector3( edge, 0, 0 );
		} else {
			return new Vector3( ( package.numMapPages - 3) * -mapWidth - edge, 0, 0 );
		}
	}
	
	/// <summary>
	/// Waits half a second and then tweens the root by shift over two seconds; isAnimating stays
	/// true until OnShifted clears it.
	/// </summary>
	private IEnumerator ShiftPage(float shift) {
        isAnimating = true;
		yield return new WaitForSeconds(0.5f);
		Vector3 newPosition = new Vector3(this.gameObject.transform.localPosition.x + shift, this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z);
		rootMapTween.from = this.gameObject.transform.localPosition;
		rootMapTween.to = newPosition;
		rootMapTween.duration = 2.0f;
		rootMapTween.Reset();
		rootMapTween.Play(true);
	}
		
	private void OnShifted() {
		isAnimating = false;
		GoToPage(this.currentPage);
	}
}
