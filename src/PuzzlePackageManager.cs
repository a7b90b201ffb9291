using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

// manages PuzzlePackage downloads and updates
public class PuzzlePackageManager : SingletonMonoBehaviour<PuzzlePackageManager>
{
	private const string PACKAGE_EXTENSION = ".unity3d";
	public const string MASTER_PACKAGE_NAME = "Master";

	public static PuzzlePackage GetPackageByName( string packageName )
	{
		return Instance.GetPackage( packageName );
	}

	// event packages
	private BetterList<PuzzlePackage> currentEventPackages;
	/// <summary>
	/// Returns the unexpired non-master package that expires soonest, or null while checks or
	/// downloads are running.
	/// </summary>
	public PuzzlePackage CurrentEventPackage
	{
		get
		{
			// wait for download downloads to complete
			if ( checkPackageCount != 0 || currentDownloads.Count > 0 )
			{
				// Dropping the cache forces a rebuild once all checks and downloads finish.
				currentEventPackages = null;
				return null;
			}
				
			// if download list is stale, update it
			if ( currentEventPackages == null )
			{
				currentEventPackages = new BetterList<PuzzlePackage>();
				foreach ( string packageName in currentPackages )
				{
					if ( packageName == MASTER_PACKAGE_NAME )
						continue;

					PuzzlePackage package = GetPackageByName( packageName );
					if ( !package.HasExpired )
					{
						currentEventPackages.Add( package );
					}
				}

				// sort by nearest expiry
				currentEventPackages.Sort( ( PuzzlePackage x, PuzzlePackage y ) =>
				{
					// Note: when doing comparisons on DateTime, you must use .ToUniveresalTime() or time zone information is thrown out!
					return x.GetExpirationDate().ToUniversalTime().CompareTo( y.GetExpirationDate().ToUniversalTime() );
				});
			}

			// return the nearest event if there is one
			return currentEventPackages.size > 0 ? currentEventPackages[ 0 ] : null;
		}
	}

	// package update checking
	private int checkPackageCount; // 'lock value' to return no events until all checked (see above)
	/// <summary>
	/// Empty until the first package list arrives.
	/// </summary>
	private string[] currentPackages = new string[ 0 ]; // the list of packages last retrieved

	// keep track of loaded asset bundles
	private Dictionary<string, AssetBundle> loadedAssetBundles = new Dictionary<string, AssetBundle>();

	// current downloads for outside world tracking
	private Dictionary<string, PackageDownload> currentDownloads = new Dictionary<string, PackageDownload>();

	public delegate void CheckPackageUpdateDelegate( bool updateRequired );
	public delegate void GetPackageListDelegate( string[] packageNames );

	protected override void Init()
	{
	}

	// check if a package on the server has a newer version than the local copy 
	public void CheckPackageUpdate( string packageName, CheckPackageUpdateDelegate onCheckPackageUpdate )
	{
		// redundant but safe
		if ( onCheckPackageUpdate == null )
			return;

		// handle offline
		if ( Application.internetReachability == NetworkReachability.NotReachable )
		{
			onCheckPackageUpdate( false );
			return;
		}

		ResourceManager.Instance.GetInfo( packageName + PACKAGE_EXTENSION, ( bool exists, DateTime lastModified ) =>
		{
			if ( exists )
			{
				PuzzlePackage package = GetPackage( packageName );
				string localVersion = package != null ? package.version : null;
				if ( Debug.isDebugBuild )
				{
					Debug.Log( "CheckPackageUpdate for " + packageName + ": " + "Local = " + localVersion + " | Server = " + CreateVersionStringFromTimestamp( lastModified ) );
				}
				// An update is needed only when the server file is newer than the local version
				// timestamp (none for a package not yet downloaded).
				onCheckPackageUpdate( GetTimestampFromVersionString( localVersion ).ToUniversalTime() < lastModified.ToUniversalTime() );
			}
			else
			{
				// no download exists yet
				onCheckPackageUpdate( false );
			}
		} );
	}

	public PackageDownload DownloadPackage( string packageName )
	{
		// don't interrupt an existing download
		if ( currentDownloads.ContainsKey( packageName ) )
		{
			return currentDownloads[ packageName ];
		}

		// set up response and store temporarily
		PackageDownload download = new PackageDownload( packageName );
		// Registered before the download starts so repeated requests share one PackageDownload.
		currentDownloads.Add( packageName, download );

		// start download with callbacks
		ResourceManager.Instance.Download( packageName + PACKAGE_EXTENSION, (float progress ) =>
		{
			download.Progress = progress;
		}, ( byte[] bytes ) =>
		{
			SavePackage( packageName, bytes );

			// must destroy any existing asset bundles because all assets must be unique
			UnloadPackage( packageName );

			// update state
			download.Progress = 1.0f;
			currentDownloads.Remove( packageName );
		} );

		return download;
	}
	
	// gets names of remote packages available
	public void GetPackageList( GetPackageListDelegate onGetPackageList )
	{
		if ( onGetPackageList == null )
			return;

		// handle offline
		if ( Application.internetReachability == NetworkReachability.NotReachable )
		{
			// return nothing
			onGetPackageList( new string[ 0 ] );
			return;
		}

		ResourceManager.Instance.GetAllFiles( ( string[] keys ) =>
		{
			BetterList<string> packageNames = new BetterList<string>();
			foreach ( string key in keys )
			{
				// extract name from the remote filename
				string packageName = key.Substring( 0, key.Length - PACKAGE_EXTENSION.Length );
				packageNames.Add( packageName );
			}

			// return whatever was found
			onGetPackageList( packageNames.size > 0 ? packageNames.ToArray() : new string[ 0 ] );
		} );
	}

	public void CheckAllPackages()
	{
		// exit early if we are already checking downloads, but protect against outside scripted calls
		if ( checkPackageCount != 0 )
		{
			return;
		}

		// default during full list search
		checkPackageCount = -1;

		// get list of online packages
		GetPackageList( ( string[] packageNames ) =>
		{
			// Each package check decrements this; it returns to 0 once every check has replied.
			checkPackageCount = packageNames.Length;
			currentPackages = packageNames;

			// update outstanding downloads individually
			foreach ( string packageName in packageNames )
			{
				string checkedPackageName = packageName;
				CheckPackageUpdate( checkedPackageName, ( bool updateRequired ) =>
				{
					if ( updateRequired )
					{
						DownloadPackage( checkedPackageName );
					}

					checkPackageCount--;
				} );
			}
		} );
	}

	private PuzzlePackage GetPackage( string packageName )
	{
		// try to find a resource that contains the default package manifest; a package only on the server has none
		GameObject resource = Resources.Load<GameObject>( packageName + "/" + packageName );
		PuzzlePackage resourcePackage = resource != null ? resource.GetComponent<PuzzlePackage>() : null;
		string resourceVersion = resourcePackage != null ? resourcePackage.version : null;

		// package has already been loaded
		if ( loadedAssetBundles.ContainsKey( packageName ) )
		{
			return ( PuzzlePackage )loadedAssetBundles[ packageName ].mainAsset;
		}

		// if local (remote) asset bundle exists, try to load it
		if ( PackageExists( packageName ) )
		{
			PuzzlePackage bundledPackage = LoadPackage( packageName );
			if ( Debug.isDebugBuild )
			{
				Debug.Log( "GetPackage for " + packageName + ": " + "Resource = " + resourceVersion + " | Download = " + bundledPackage.version );
			}
			
			// if resource version is later, unload bundle and return resource
			if ( GetTimestampFromVersionString( bundledPackage.version ) > GetTimestampFromVersionString( resourceVersion ) )
			{
				return bundledPackage;
			}
			else
			{
				UnloadPackage( packageName );
			}
		}
		else if ( Debug.isDebugBuild )
		{
			Debug.Log( "GetPackage for " + packageName + ": " + "Resource = " + resourceVersion + " | Download = N/A" );
		}

		// return resource version (null if there is none) if no bundle or if newer than bundle
		return resourcePackage;
	}

	private PuzzlePackage LoadPackage( string packageName )
	{
		string packagePath = Path.Combine( Application.temporaryCachePath, packageName + PACKAGE_EXTENSION );

		if ( !loadedAssetBundles.ContainsKey( packageName ) )
		{
			
			byte[] bytes;
			using ( FileStream stream = File.OpenRead( packagePath ) )
			{
				bytes = new byte[ stream.Length ];
				stream.Read( bytes, 0, bytes.Length );
			}

			// Bundles are cached per name; loading the same name twice would fail.
			AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate( bytes );
			loadedAssetBundles.Add( packageName, bundle );
		}
		
		PuzzlePackage package = ( PuzzlePackage )loadedAssetBundles[ packageName ].mainAsset;
		package.version = CreateVersionStringFromTimestamp( File.GetCreationTimeUtc( packagePath ) );

		// asset bundles are special in that they cannot exist in the normal Resources folder
		package.isAssetBundle = true;
		package.assetBundle = loadedAssetBundles[ packageName ];

		return package;
	}

	private void UnloadPackage( string packageName )
	{
		if ( loadedAssetBundles.ContainsKey( packageName ) )
		{
			loadedAssetBundles[ packageName ].Unload( true );
			loadedAssetBundles.Remove( packageName );
		}
	}

	private void SavePackage( string packageName, byte[] bytes )
	{
		if ( PackageExists( packageName ) )
		{
			DeletePackage( packageName );
		}

		// An existing file is deleted first because OpenWrite does not truncate.
		using ( FileStream stream = File.OpenWrite( Path.Combine( Application.temporaryCachePath, packageName + PACKAGE_EXTENSION ) ) )
		{
			stream.Write( bytes, 0, bytes.Length );
		}
	}

	private bool PackageExists( string packageName )
	{
		return File.Exists( Path.Combine( Application.temporaryCachePath, packageName + PACKAGE_EXTENSION ) );
	}

	private void DeletePackage( string packageName )
	{
		File.Delete( Path.Combine( Application.temporaryCachePath, packageName + PACKAGE_EXTENSION ) );
	}

	// package version is a string containing a datestamp in R format
	private System.DateTime GetTimestampFromVersionString( string version )
	{
		System.DateTime timestamp = System.DateTime.MinValue;
		System.DateTime.TryParse( version, out timestamp );
		return timestamp;
	}

	public static string CreateVersionStringFromTimestamp( System.DateTime timestamp )
	{
		// RFC1123 format in UTC, e.g. "Mon, 01 Jan 2024 00:00:00 GMT";
		// GetTimestampFromVersionString parses it back, returning MinValue on failure.
		return timestamp.ToUniversalTime().ToString( "r" );
	}
}

public class PackageDownload
{
	public string Name;
	public float Progress;

	public PackageDownload( string name ) 
	{ 
		Name = name; 
	}

	public bool IsDone
	{
		// Done once progress reaches 1, which the completion callback sets.
		get { return Progress >= 1.0f; }
	}
}
