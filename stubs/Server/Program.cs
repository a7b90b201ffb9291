// Stand-in for the game's server: the console start of GameServer.
using System;
using System.Threading;

/// <summary>
/// dotnet run --project stubs/Server -- [port] [data folder]
/// Port: first argument, else env GAME_SERVER_PORT, else 8765 (0 picks a free one).
/// Data folder: second argument, else env GAME_SERVER_DATA, else ./server-data.
/// Runs until Ctrl+C.
/// </summary>
internal static class Program
{
	public static int Main( string[] args )
	{
		string portText = args.Length > 0 ? args[ 0 ] : Environment.GetEnvironmentVariable( "GAME_SERVER_PORT" );
		string folder = args.Length > 1 ? args[ 1 ] : Environment.GetEnvironmentVariable( "GAME_SERVER_DATA" );
		int port = 8765;
		if ( !string.IsNullOrEmpty( portText ) && ( !int.TryParse( portText, out port ) || port < 0 || port > 65535 ) )
		{
			Console.Error.WriteLine( "usage: Server [port] [data folder]" );
			return 2;
		}
		if ( string.IsNullOrEmpty( folder ) )
			folder = "server-data";

		GameServer server = new GameServer();
		server.Start( port, folder );
		Console.WriteLine( "Game server stand-in on " + server.Url + " (data in " + server.DataFolder + "); Ctrl+C stops it." );

		ManualResetEvent stop = new ManualResetEvent( false );
		Console.CancelKeyPress += ( sender, e ) =>
		{
			e.Cancel = true;
			stop.Set();
		};
		stop.WaitOne();
		server.Stop();
		return 0;
	}
}
