namespace Engine.Utility {
	/// <summary>
	/// Marks the game's character controllers (BaseController and CharacterController). Nothing is
	/// called through it, so it declares no members.
	/// </summary>
	public interface ICharacterController {
	}
}
