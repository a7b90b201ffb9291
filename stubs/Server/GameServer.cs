// Stand-in for the game's server: stores the progress and play logs it is sent and serves package files, over HTTP on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

/// <summary>
/// Requests it answers (what WebServiceManager and ResourceManager send):
///   POST /Progress/UpdateProgress  body { "sessions": [...], "plays": [...] }: appended to progress/&lt;player&gt;.json
///   POST /Progress/GetProgress     the player's best result per level, from the stored plays
///   GET  /packages/                [ { "name", "lastModified", "size" } ] for each packages/*.unity3d
///   GET|HEAD /packages/&lt;file&gt;      the file, with Last-Modified
/// The player is named by the X-Player-Id header. Replies to Progress are { "response": { "success": ..., ... } }.
/// </summary>
public class GameServer
{
	public const string PLAYER_ID_HEADER = "X-Player-Id";
	private const string PACKAGE_EXTENSION = ".unity3d";
	private static readonly Regex PlayerIdPattern = new Regex( "^[A-Za-z0-9_-]{1,64}$" );

	private HttpListener listener;
	private readonly object storeLock = new object();

	public int Port { get; private set; }
	public string DataFolder { get; private set; }
	public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
	public string PackagesFolder { get { return Path.Combine( DataFolder, "packages" ); } }
	public string ProgressFolder { get { return Path.Combine( DataFolder, "progress" ); } }

	/// <summary>
	/// Listens on 127.0.0.1:port (0 picks a free port, see Port) with its data in folder.
	/// </summary>
	public void Start( int port, string folder )
	{
		DataFolder = Path.GetFullPath( folder );
		Directory.CreateDirectory( PackagesFolder );
		Directory.CreateDirectory( ProgressFolder );

		for ( int attempt = 0; ; ++attempt )
		{
			Port = port != 0 ? port : FreePort();
			listener = new HttpListener();
			listener.Prefixes.Add( Url );
			listener.Prefixes.Add( "http://localhost:" + Port + "/" );
			try
			{
				listener.Start();
				break;
			}
			catch ( HttpListenerException )
			{
				// a picked port may be taken between picking and listening: try another
				listener.Close();
				if ( port != 0 || attempt >= 5 )
					throw;
			}
		}
		Task.Run( Serve );
	}

	public void Stop()
	{
		if ( listener != null )
		{
			listener.Close();
			listener = null;
		}
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
		probe.Start();
		int port = ( ( IPEndPoint )probe.LocalEndpoint ).Port;
		probe.Stop();
		return port;
	}

	private async Task Serve()
	{
		HttpListener current = listener;
		while ( current.IsListening )
		{
			HttpListenerContext context;
			try
			{
				context = await current.GetContextAsync();
			}
			catch ( Exception )
			{
				return; // stopped
			}
			_ = Task.Run( () => Handle( context ) );
		}
	}

	private void Handle( HttpListenerContext context )
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		try
		{
			string path = Uri.UnescapeDataString( request.Url.AbsolutePath );
			if ( request.HttpMethod == "POST" && path == "/Progress/UpdateProgress" )
				UpdateProgress( request, response );
			else if ( request.HttpMethod == "POST" && path == "/Progress/GetProgress" )
				GetProgress( request, response );
			else if ( request.HttpMethod == "GET" && path == "/packages/" )
				ListPackages( response );
			else if ( ( request.HttpMethod == "GET" || request.HttpMethod == "HEAD" ) && path.StartsWith( "/packages/" ) )
				SendPackage( path.Substring( "/packages/".Length ), request.HttpMethod == "HEAD", response );
			else
				Reply( response, 404, Failure( "unknown request " + request.HttpMethod + " " + path ) );
		}
		catch ( Exception e )
		{
			try
			{
				Reply( response, 500, Failure( e.Message ) );
			}
			catch ( Exception )
			{
			}
		}
		finally
		{
			response.Close();
		}
	}

	private void UpdateProgress( HttpListenerRequest request, HttpListenerResponse response )
	{
		string player = PlayerId( request );
		JsonObject log;
		try
		{
			log = JsonNode.Parse( ReadBody( request ) ) as JsonObject;
		}
		catch ( JsonException )
		{
			log = null;
		}
		if ( player == null || log == null )
		{
			Reply( response, 400, Failure( player == null ? "bad player id" : "body is not a JSON object" ) );
			return;
		}

		lock ( storeLock )
		{
			JsonObject stored = LoadProgress( player );
			foreach ( string list in new[] { "sessions", "plays" } )
			{
				JsonArray sent = log[ list ] as JsonArray;
				if ( sent == null )
					continue;
				JsonArray kept = ( JsonArray )stored[ list ];
				foreach ( JsonNode entry in sent )
					kept.Add( entry != null ? entry.DeepClone() : null );
			}
			string file = ProgressFile( player );
			File.WriteAllText( file + ".tmp", stored.ToJsonString( new JsonSerializerOptions { WriteIndented = true } ) );
			File.Move( file + ".tmp", file, true );
		}

		JsonObject reply = new JsonObject();
		reply[ "success" ] = true;
		Reply( response, 200, Wrap( reply ) );
	}

	// best won result per (package, level) over every play stored for the player
	private void GetProgress( HttpListenerRequest request, HttpListenerResponse response )
	{
		string player = PlayerId( request );
		if ( player == null )
		{
			Reply( response, 400, Failure( "bad player id" ) );
			return;
		}

		JsonArray plays;
		lock ( storeLock )
		{
			plays = ( JsonArray )LoadProgress( player )[ "plays" ];
		}

		JsonArray content = new JsonArray();
		var levels = plays.OfType<JsonObject>()
			.Select( play => new
			{
				package = Text( play[ "package" ] ),
				level = Number( play[ "level" ] ),
				won = Text( play[ "outcome" ] ) == "won",
				score = Number( play[ "score" ] ),
				stars = Number( play[ "stars" ] )
			} )
			.Where( play => play.level > 0 )
			.GroupBy( play => new { play.package, play.level } )
			.OrderBy( g => g.Key.package, StringComparer.Ordinal ).ThenBy( g => g.Key.level );
		foreach ( var level in levels )
		{
			JsonObject entry = new JsonObject();
			entry[ "package" ] = level.Key.package;
			entry[ "level" ] = level.Key.level;
			entry[ "has_completed" ] = level.Any( play => play.won );
			entry[ "high_score" ] = level.Where( play => play.won ).Select( play => play.score ).DefaultIfEmpty( 0 ).Max();
			entry[ "high_stars" ] = level.Where( play => play.won ).Select( play => play.stars ).DefaultIfEmpty( 0 ).Max();
			content.Add( entry );
		}

		JsonObject reply = new JsonObject();
		reply[ "success" ] = true;
		reply[ "content" ] = content;
		Reply( response, 200, Wrap( reply ) );
	}

	private void ListPackages( HttpListenerResponse response )
	{
		JsonArray list = new JsonArray();
		foreach ( string file in Directory.GetFiles( PackagesFolder, "*" + PACKAGE_EXTENSION ).OrderBy( f => f, StringComparer.Ordinal ) )
		{
			JsonObject entry = new JsonObject();
			entry[ "name" ] = Path.GetFileName( file );
			entry[ "lastModified" ] = LastModified( file ).ToString( "yyyy-MM-ddTHH:mm:ssZ" );
			entry[ "size" ] = new FileInfo( file ).Length;
			list.Add( entry );
		}
		Reply( response, 200, list );
	}

	private void SendPackage( string name, bool headOnly, HttpListenerResponse response )
	{
		string file = Path.Combine( PackagesFolder, name );
		if ( name.Length == 0 || name != Path.GetFileName( name ) || !File.Exists( file ) )
		{
			response.StatusCode = 404;
			return;
		}

		byte[] bytes = File.ReadAllBytes( file );
		response.StatusCode = 200;
		response.ContentType = "application/octet-stream";
		response.Headers.Set( "Last-Modified", LastModified( file ).ToString( "r" ) );
		response.ContentLength64 = bytes.Length;
		if ( !headOnly )
			response.OutputStream.Write( bytes, 0, bytes.Length );
	}

	// whole seconds, as HTTP dates carry them
	private static DateTime LastModified( string file )
	{
		DateTime time = File.GetLastWriteTimeUtc( file );
		return new DateTime( time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc );
	}

	private static string PlayerId( HttpListenerRequest request )
	{
		string id = request.Headers[ PLAYER_ID_HEADER ];
		return id != null && PlayerIdPattern.IsMatch( id ) ? id : null;
	}

	private string ProgressFile( string player )
	{
		return Path.Combine( ProgressFolder, player + ".json" );
	}

	private JsonObject LoadProgress( string player )
	{
		string file = ProgressFile( player );
		JsonObject stored = File.Exists( file ) ? JsonNode.Parse( File.ReadAllText( file ) ) as JsonObject : null;
		stored = stored ?? new JsonObject();
		foreach ( string list in new[] { "sessions", "plays" } )
		{
			if ( !( stored[ list ] is JsonArray ) )
				stored[ list ] = new JsonArray();
		}
		return stored;
	}

	private static string ReadBody( HttpListenerRequest request )
	{
		using ( StreamReader reader = new StreamReader( request.InputStream, request.ContentEncoding ?? Encoding.UTF8 ) )
			return reader.ReadToEnd();
	}

	private static string Text( JsonNode node )
	{
		return node is JsonValue value && value.TryGetValue( out string text ) ? text : string.Empty;
	}

	private static int Number( JsonNode node )
	{
		return node is JsonValue value && value.TryGetValue( out int number ) ? number : 0;
	}

	private static JsonObject Wrap( JsonObject reply )
	{
		JsonObject body = new JsonObject();
		body[ "response" ] = reply;
		return body;
	}

	private static JsonObject Failure( string error )
	{
		JsonObject reply = new JsonObject();
		reply[ "success" ] = false;
		reply[ "error" ] = error;
		return Wrap( reply );
	}

	private static void Reply( HttpListenerResponse response, int status, JsonNode body )
	{
		byte[] bytes = Encoding.UTF8.GetBytes( body.ToJsonString() );
		response.StatusCode = status;
		response.ContentType = "application/json; charset=utf-8";
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write( bytes, 0, bytes.Length );
	}
}
