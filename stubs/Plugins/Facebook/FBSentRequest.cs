// Stand-in record of an app request the Facebook SDK would have sent; kept in FB.SentRequests.
namespace Facebook
{
	public class FBSentRequest
	{
		public string Id;
		public string Message;
		public string[] To;
		public string Data;
		public string Title;
	}
}
