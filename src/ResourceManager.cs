using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Remote files in the server's packages/ folder. Refresh reads the server's file list (names and
/// last-modified times); GetInfo and GetAllFiles answer from that list, waiting for it if it is
/// still on its way. Download fetches one file with progress. Every callback runs from Update, on
/// the main thread; with the server unreachable the list is empty.
/// </summary>
public class ResourceManager : SingletonMonoBehaviour<ResourceManager>
{
	private const string FOLDER = "packages/";

	public delegate void GetInfoDelegate( bool exists, DateTime lastModified );
	public delegate void GetAllFilesDelegate( string[] keys );
	public delegate void DownloadProgressDelegate( float progress );
	public delegate void DownloadCompleteDelegate( byte[] bytes );

	// file list: requested by Refresh, kept once it arrives
	private Task<Dictionary<string, DateTime>> listRequest;
	private Dictionary<string, DateTime> files;
	private List<Action> waitingForList = new List<Action>();

	private class FileDownload
	{
		public string name;
		public Task<byte[]> task;
		public long received;
		public long total;
		public float reported = -1.0f;
		public DownloadProgressDelegate onProgress;
		public DownloadCompleteDelegate onComplete;
	}
	private List<FileDownload> downloads = new List<FileDownload>();

	/// <summary>
	/// Drops the known file list and asks the server for it again.
	/// </summary>
	public void Refresh()
	{
		files = null;
		if ( Application.internetReachability == NetworkReachability.NotReachable )
			listRequest = Task.FromResult( new Dictionary<string, DateTime>() );
		else
			listRequest = FetchList();
	}

	public void GetInfo( string fileName, GetInfoDelegate onGetInfo )
	{
		WhenListed( () =>
		{
			DateTime lastModified;
			bool exists = files.TryGetValue( fileName, out lastModified );
			onGetInfo( exists, exists ? lastModified : DateTime.MinValue );
		} );
	}

	public void GetAllFiles( GetAllFilesDelegate onGetAllFiles )
	{
		WhenListed( () =>
		{
			List<string> keys = new List<string>( files.Keys );
			keys.Sort( StringComparer.Ordinal );
			onGetAllFiles( keys.ToArray() );
		} );
	}

	/// <summary>
	/// Fetches a file; onProgress gets its fraction (below 1) each frame it grows, onComplete its
	/// bytes. A failed download is logged and calls neither again.
	/// </summary>
	public void Download( string fileName, DownloadProgressDelegate onProgress, DownloadCompleteDelegate onComplete )
	{
		FileDownload download = new FileDownload();
		download.name = fileName;
		download.onProgress = onProgress;
		download.onComplete = onComplete;
		download.task = Fetch( download );
		downloads.Add( download );
	}

	private void WhenListed( Action action )
	{
		if ( listRequest == null )
			Refresh();
		waitingForList.Add( action );
	}

	private static string FileUrl( string fileName )
	{
		return WebServiceManager.ServerUrl + FOLDER + Uri.EscapeDataString( fileName );
	}

	// the server lists its files as [ { "name": "Master.unity3d", "lastModified": "2024-01-01T00:00:00Z" }, ... ]
	private static async Task<Dictionary<string, DateTime>> FetchList()
	{
		string json = await WebServiceManager.Client.GetStringAsync( WebServiceManager.ServerUrl + FOLDER ).ConfigureAwait( false );
		Dictionary<string, DateTime> list = new Dictionary<string, DateTime>();
		JArray entries;
		using ( JsonTextReader reader = new JsonTextReader( new StringReader( json ) ) )
		{
			reader.DateParseHandling = DateParseHandling.None;
			entries = JArray.Load( reader );
		}
		foreach ( JToken entry in entries )
		{
			DateTime lastModified = DateTime.ParseExact( ( string )entry[ "lastModified" ], "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture,
														 DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal );
			list[ ( string )entry[ "name" ] ] = lastModified;
		}
		return list;
	}

	private static async Task<byte[]> Fetch( FileDownload download )
	{
		using ( HttpResponseMessage response = await WebServiceManager.Client.GetAsync( FileUrl( download.name ), HttpCompletionOption.ResponseHeadersRead ).ConfigureAwait( false ) )
		{
			response.EnsureSuccessStatusCode();
			Interlocked.Exchange( ref download.total, response.Content.Headers.ContentLength ?? 0 );
			using ( Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait( false ) )
			using ( MemoryStream bytes = new MemoryStream() )
			{
				byte[] buffer = new byte[ 16384 ];
				int read;
				while ( ( read = await stream.ReadAsync( buffer, 0, buffer.Length ).ConfigureAwait( false ) ) > 0 )
				{
					bytes.Write( buffer, 0, read );
					Interlocked.Add( ref download.received, read );
				}
				return bytes.ToArray();
			}
		}
	}

	private void Update()
	{
		// file list arrived (an unreachable or broken server counts as no files)
		if ( files == null && listRequest != null && listRequest.IsCompleted )
		{
			if ( listRequest.Status == TaskStatus.RanToCompletion )
			{
				files = listRequest.Result;
			}
			else
			{
				files = new Dictionary<string, DateTime>();
				if ( Debug.isDebugBuild )
					Debug.Log( "ResourceManager: file list failed: " + listRequest.Exception.GetBaseException().Message );
			}
		}
		// one at a time, removed first: a callback that throws leaves the rest for the next frame
		while ( files != null && waitingForList.Count > 0 )
		{
			Action action = waitingForList[ 0 ];
			waitingForList.RemoveAt( 0 );
			action();
		}

		for ( int i = 0; i < downloads.Count; )
		{
			FileDownload download = downloads[ i ];
			if ( download.task.IsCompleted )
			{
				downloads.RemoveAt( i );
				if ( download.task.Status == TaskStatus.RanToCompletion )
				{
					download.onComplete( download.task.Result );
				}
				else
				{
					Debug.Log( "ResourceManager: download of " + download.name + " failed: " + download.task.Exception.GetBaseException().Message );
				}
				continue;
			}

			// stays below 1 until the bytes are handed over: callers treat 1 as done
			long total = Interlocked.Read( ref download.total );
			float progress = total > 0 ? Math.Min( ( float )Interlocked.Read( ref download.received ) / total, 0.99f ) : 0.0f;
			if ( progress != download.reported && download.onProgress != null )
			{
				download.reported = progress;
				download.onProgress( progress );
			}
			++i;
		}
	}
}
