/// <summary>
/// Body of the server's Progress/GetProgress request. The server answers with the progress it has
/// collected for this player (who is named by WebServiceManager's player id header), so the
/// request itself carries no fields.
/// </summary>
public class GetProgressData
{
}
