/// <summary>
/// The build's name and version, as shown in notifications and sent with the session logs.
/// </summary>
public static class GameInfo
{
	public const string AppName = "Zombie Match";
	public const string Version = "1.0";
}
