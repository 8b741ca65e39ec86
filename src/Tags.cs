/// <summary>
/// Holds the tag string that marks the game's controller object.
/// </summary>
public static class Tags {
	public const string GAME_CONTROLLER = "GameController";
}
