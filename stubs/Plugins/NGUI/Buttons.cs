// Stand-in for NGUI's UIButton and UIButtonMessage: a click sends the message to the target.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	public bool includeChildren;

	/// <summary>Sends functionName to target (this object when none) with this button's object as the argument.</summary>
	public void OnClick()
	{
		if (string.IsNullOrEmpty(functionName))
			return;
		GameObject receiver = target != null ? target : gameObject;
		if (includeChildren)
			receiver.BroadcastMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		else
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
