using System;

/// <summary>
/// A pending app request sent to the player; Data tells what it is (a gift of a life, an ask for
/// one).
/// </summary>
public class FacebookAppRequest
{
	public string Id { get; private set; }
	public FacebookUser From { get; private set; }
	public string Message { get; private set; }
	public string Data { get; private set; }
	public DateTime CreatedTime { get; private set; }

	public FacebookAppRequest(string id, FacebookUser from, string message, string data, DateTime createdTime)
	{
		Id = id;
		From = from;
		Message = message;
		Data = data;
		CreatedTime = createdTime;
	}
}
