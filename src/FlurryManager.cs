using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reports analytics events. Parameters are "Key = Value" strings; a string without " = " is sent
/// as a key with an empty value.
/// </summary>
public class FlurryManager : SingletonMonoBehaviour<FlurryManager>
{
	public void LogEvent(string eventName, params string[] parameters)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		if (parameters != null)
		{
			foreach (string parameter in parameters)
			{
				int split = parameter.IndexOf('=');
				if (split < 0)
				{
					values[parameter.Trim()] = string.Empty;
				}
				else
				{
					values[parameter.Substring(0, split).Trim()] = parameter.Substring(split + 1).Trim();
				}
			}
		}
		FlurryAgent.LogEvent(eventName, values);
	}
}
