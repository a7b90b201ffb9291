using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// Talks to the game server: each request is a JSON POST to &lt;server&gt;/&lt;service&gt;/&lt;method&gt;
/// carrying this device's player id in the X-Player-Id header. Requests run in the background;
/// their callbacks are delivered from Update, on the main thread, in a later frame.
/// </summary>
public class WebServiceManager : SingletonMonoBehaviour<WebServiceManager>
{
	public const string DEFAULT_SERVER_URL = "http://127.0.0.1:8765/";
	public const string PLAYER_ID_HEADER = "X-Player-Id";
	private const string PLAYER_ID_KEY = "WebServicePlayerId";
	private const int REQUEST_TIMEOUT_SECONDS = 15;

	public delegate void RequestCallbackDelegate( bool success, WebServiceResponse data );

	private static HttpClient client;

	private class PendingRequest
	{
		public Task<string> task;
		public RequestCallbackDelegate callback;
	}
	private List<PendingRequest> pendingRequests = new List<PendingRequest>();

	/// <summary>
	/// Base URL of the game server, from env GAME_SERVER_URL, always ending in a slash.
	/// </summary>
	public static string ServerUrl
	{
		get
		{
			string url = Environment.GetEnvironmentVariable( "GAME_SERVER_URL" );
			if ( string.IsNullOrEmpty( url ) )
				url = DEFAULT_SERVER_URL;
			return url.EndsWith( "/" ) ? url : url + "/";
		}
	}

	/// <summary>
	/// Shared by the game's web classes; requests give up after REQUEST_TIMEOUT_SECONDS.
	/// </summary>
	public static HttpClient Client
	{
		get
		{
			if ( client == null )
			{
				client = new HttpClient();
				client.Timeout = TimeSpan.FromSeconds( REQUEST_TIMEOUT_SECONDS );
			}
			return client;
		}
	}

	/// <summary>
	/// Identifies this install to the server; made once and kept in PlayerPrefs.
	/// </summary>
	public string PlayerId
	{
		get
		{
			string id = PlayerPrefs.GetString( PLAYER_ID_KEY );
			if ( string.IsNullOrEmpty( id ) )
			{
				id = Guid.NewGuid().ToString( "N" );
				PlayerPrefs.SetString( PLAYER_ID_KEY, id );
				PlayerPrefs.Save();
			}
			return id;
		}
	}

	/// <summary>
	/// True when the device has a network; with requireWifi only a local area network counts.
	/// </summary>
	public bool HasValidNetworkConnection( bool requireWifi )
	{
		if ( requireWifi )
			return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	/// <summary>
	/// Posts data as JSON. The callback gets success only for a 2xx reply whose body is JSON;
	/// offline, refused or failed requests give (false, empty response).
	/// </summary>
	public void SendRequest( string service, string method, object data, RequestCallbackDelegate callback )
	{
		PendingRequest request = new PendingRequest();
		request.callback = callback;
		if ( HasValidNetworkConnection( false ) )
		{
			HttpRequestMessage message = new HttpRequestMessage( HttpMethod.Post, ServerUrl + service + "/" + method );
			message.Headers.Add( PLAYER_ID_HEADER, PlayerId );
			message.Content = new StringContent( JsonConvert.SerializeObject( data ), Encoding.UTF8, "application/json" );
			request.task = Post( message );
		}
		else
		{
			request.task = Task.FromResult<string>( null );
		}
		pendingRequests.Add( request );
	}

	private static async Task<string> Post( HttpRequestMessage message )
	{
		using ( message )
		using ( HttpResponseMessage response = await Client.SendAsync( message ).ConfigureAwait( false ) )
		{
			if ( !response.IsSuccessStatusCode )
				return null;
			return await response.Content.ReadAsStringAsync().ConfigureAwait( false );
		}
	}

	private void Update()
	{
		// deliver finished requests in the order they were sent
		for ( int i = 0; i < pendingRequests.Count; )
		{
			PendingRequest request = pendingRequests[ i ];
			if ( !request.task.IsCompleted )
			{
				++i;
				continue;
			}
			pendingRequests.RemoveAt( i );

			WebServiceResponse response = null;
			if ( request.task.Status == TaskStatus.RanToCompletion && request.task.Result != null )
			{
				try
				{
					response = WebServiceResponse.Parse( request.task.Result );
				}
				catch ( JsonException )
				{
				}
			}
			else if ( request.task.IsFaulted && Debug.isDebugBuild )
			{
				Debug.Log( "WebServiceManager: request failed: " + request.task.Exception.GetBaseException().Message );
			}

			if ( request.callback != null )
			{
				request.callback( response != null, response ?? new WebServiceResponse( null ) );
			}
		}
	}
}
