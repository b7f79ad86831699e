/// <summary>
/// Named Unity layer numbers, such as the layer EnemyHealth gives dead enemies.
/// </summary>
public class Constants {
	public const int

	Default = 0,
	TransparentFX = 1,
	IgnoreRaycast = 2,
	Water = 4,
	UI = 5,

	Obstacle = 8,

	InvisibleWall = 9,
	Player = 10,
	EnemyIgnore = 11,
	Enemy = 12,
	PlayerNoEnemyCollisionLayer = 13,
	Walkable = 14,
	EnemyNoCollision = 15,
	NoCollision = 16;


}
