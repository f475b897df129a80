/*
 * Names three gameplay modes; Total comes last with the value 3.
 */
namespace CelesteSMB;

public enum GameplayType
{
	Arcade,
	Relaxed,
	Explore,
	Total
}
