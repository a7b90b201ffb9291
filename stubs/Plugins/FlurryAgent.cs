// Stand-in for the Flurry analytics agent: events are only recorded in FlurryAgent.Events.
using System.Collections.Generic;

public static class FlurryAgent
{
	/// <summary>Each logged event: its name and a copy of its parameters.</summary>
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static void LogEvent(string name, Dictionary<string, string> parameters)
	{
		Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters)));
	}
}
