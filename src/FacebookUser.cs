using System;
using Facebook;
using UnityEngine;

/// <summary>
/// A Facebook profile (the player or a friend). One instance per id, so a picture is downloaded
/// once and shared by every widget that asks for it.
/// </summary>
public class FacebookUser
{
	public string Id { get; private set; }
	public string Name { get; internal set; }

	private Texture2D picture;
	private bool loadingPicture;
	private Action<Texture2D> pictureCallbacks;

	public FacebookUser(string id, string name)
	{
		Id = id;
		Name = name;
	}

	/// <summary>
	/// Answers at once when the picture is already here, otherwise when the download finishes.
	/// </summary>
	public void LoadPicture(Action<Texture2D> callback)
	{
		if (picture != null)
		{
			callback(picture);
			return;
		}
		pictureCallbacks += callback;
		if (loadingPicture)
			return;
		loadingPicture = true;
		FB.API("/" + Id + "/picture", HttpMethod.GET, OnPicture);
	}

	public void RemoveCallback(Action<Texture2D> callback)
	{
		pictureCallbacks -= callback;
	}

	void OnPicture(FBResult result)
	{
		loadingPicture = false;
		if (result.Error != null)
		{
			// Callbacks stay queued; the next LoadPicture tries again.
			Debug.Log("Facebook picture for " + Id + " failed: " + result.Error);
			return;
		}
		picture = result.Texture;
		Action<Texture2D> callbacks = pictureCallbacks;
		pictureCallbacks = null;
		if (callbacks != null)
			callbacks(picture);
	}
}
