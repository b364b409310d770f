using UnityEngine;

/// <summary>
/// Sits on an object that also holds a PlayerSpawn. A level with one starts at once at that spawn,
/// as the given character and with god mode if enabled: GameState skips saves, intro and
/// character select.
/// </summary>
public class PlayerSpawnOverride : MonoBehaviour
{
	/// <summary>
	/// The characters in Player.ChangeCharacter's order.
	/// </summary>
	public enum Character
	{
		Josh,
		Collin,
		Marc,
		Andy
	}

	public bool enableGodMode;
	public Character player;
}
