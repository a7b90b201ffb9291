using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Read-only view of a JSON reply from the game server. Indexing a missing key gives an empty
/// response whose values read as false / 0 / null, so callers can chain lookups safely.
/// </summary>
public class WebServiceResponse : IEnumerable<WebServiceResponse>
{
	private JToken token;

	public WebServiceResponse( JToken token )
	{
		this.token = token;
	}

	public static WebServiceResponse Parse( string json )
	{
		// strings stay strings: no date conversion
		using ( JsonTextReader reader = new JsonTextReader( new StringReader( json ) ) )
		{
			reader.DateParseHandling = DateParseHandling.None;
			return new WebServiceResponse( JToken.Load( reader ) );
		}
	}

	public WebServiceResponse this[ string key ]
	{
		get
		{
			JObject jsonObject = token as JObject;
			return new WebServiceResponse( jsonObject != null ? jsonObject[ key ] : null );
		}
	}

	public bool BoolValue
	{
		get
		{
			JValue value = token as JValue;
			if ( value == null || value.Value == null )
				return false;
			switch ( value.Type )
			{
			case JTokenType.Boolean:
				return ( bool )value;
			case JTokenType.Integer:
			case JTokenType.Float:
				return ( double )value != 0;
			default:
				string text = value.ToString().Trim();
				return text == "1" || text.ToLowerInvariant() == "true";
			}
		}
	}

	public int IntValue
	{
		get
		{
			JValue value = token as JValue;
			if ( value == null || value.Value == null )
				return 0;
			if ( value.Type == JTokenType.Boolean )
				return ( bool )value ? 1 : 0;
			double number;
			if ( double.TryParse( value.ToString( System.Globalization.CultureInfo.InvariantCulture ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number ) )
				return ( int )number;
			return 0;
		}
	}

	public string StringValue
	{
		get
		{
			JValue value = token as JValue;
			if ( value == null || value.Value == null )
				return null;
			return value.ToString( System.Globalization.CultureInfo.InvariantCulture );
		}
	}

	// the elements of an array, or the values of an object
	public IEnumerator<WebServiceResponse> GetEnumerator()
	{
		JContainer container = token as JContainer;
		if ( container == null )
			yield break;
		foreach ( JToken child in token is JObject ? ( ( JObject )token ).PropertyValues() : container.Children() )
			yield return new WebServiceResponse( child );
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
