/// <summary>
/// The in-level power-ups: their save ids, default backpack capacity and icon sprites. The order
/// of Type is the order of LootPanel.iconSprites.
/// </summary>
public static class PowerUps
{
	public enum Type
	{
		GameHammer,
		GameGrenade,
		GameReinforce
	}

	private const int DEFAULT_CAPACITY = 5;

	public static string TypeToID(Type type)
	{
		switch (type)
		{
		case Type.GameHammer: return "pu_game_hammer";
		case Type.GameGrenade: return "pu_game_grenade";
		default: return "pu_game_reinforce";
		}
	}

	/// <summary>
	/// Capacity of a fresh backpack, and the step an upgrade adds; 0 for ids that are not power-ups.
	/// </summary>
	public static int DefaultCapacityForPowerupID(string id)
	{
		if (id == "pu_game_hammer" || id == "pu_game_grenade" || id == "pu_game_reinforce")
			return DEFAULT_CAPACITY;
		return 0;
	}

	public static string SpriteForPowerup(Type type)
	{
		switch (type)
		{
		case Type.GameHammer: return "icon_pu_hammer";
		case Type.GameGrenade: return "icon_pu_grenade";
		default: return "icon_pu_reinforce";
		}
	}

	public static string TitleForPowerup(Type type)
	{
		M3GameData data = M3GameData.Main;
		switch (type)
		{
		case Type.GameHammer: return data.powerupHammerTitle;
		case Type.GameGrenade: return data.powerupGrenadeTitle;
		default: return data.powerupBodyguardTitle;
		}
	}

	public static string DescriptionForPowerup(Type type)
	{
		M3GameData data = M3GameData.Main;
		switch (type)
		{
		case Type.GameHammer: return data.powerupHammerDescription;
		case Type.GameGrenade: return data.powerupGrenadeDescription;
		default: return data.powerupBodyguardDescription;
		}
	}
}
