/// <summary>
/// On demand constants class. Here are the definitions of the paths for the asset bundles
/// </summary>
public class OndemandConstants
{
	// Cover sprite image path
	public const string COVER_PATH = "OnDemand/Cover/";
	// Sprite base path
	public const string SPRITES_PATH = "OnDemand/Sprites/";
	// Goal sprites base path
	public const string GOAL_SPRITES_PATH = SPRITES_PATH + "Goals/";
	// Summer sprites base path
	public const string SUMMER_SPRITES_PATH = SPRITES_PATH + "Summer/";

	// Prefabs Scene path
	public const string TUTORIAL_PREFABS_PATH = "OnDemand/Game/Tutorial/";
	// Particles prefab path
	public const string PARTICLES_PREFABS_PATH = "OnDemand/Particles/";
	// Howto prefabs path
	public const string HOWTO_PREFABS_PATH = "OnDemand/UI/HowTo/";

	// Textures
	public const string TEXTURES_PATH = "OnDemand/Textures/";

	// Materials
	public const string MATERIAL_PATH = "OnDemand/Material/";

	/// <summary>
	/// All paths end in a slash so a file name can be appended directly.
	/// </summary>
	public const string UI_PATH = "OnDemand/UI/";
	public const string GAME_PATH = "OnDemand/Game/";
	public const string MAP_PATH = "OnDemand/Map/";
	/// <summary>
	/// Built on SPRITES_PATH, so changing that base moves this folder too, like the goal and summer
	/// sprites.
	/// </summary>
	public const string XPROMO_SPRITES_PATH = SPRITES_PATH + "XPromo/";

	// SKeletons
	public const string CONTROLLERS_PATH = "OnDemand/Controllers/";
}
