// Stand-in for the Facebook SDK's FBResult: the answer text (JSON), an error, or a downloaded picture.
using UnityEngine;

namespace Facebook
{
	public class FBResult
	{
		public string Text { get; private set; }
		public string Error { get; private set; }
		public Texture2D Texture { get; private set; }

		internal FBResult(string text, string error, Texture2D texture = null)
		{
			Text = text;
			Error = error;
			Texture = texture;
		}
	}
}
