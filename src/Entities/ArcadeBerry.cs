using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace CelesteSMB.Entities;

/// <summary>
/// A berry of the room: touching it adds 1 (small) or 10 to the room's unbanked berries, which the
/// EndHeart banks and a death loses.
/// </summary>
[CustomEntity("ElmeRix/ArcadeBerry")]
public class ArcadeBerry : Entity
{
	private bool small;

	public ArcadeBerry(EntityData data, Vector2 offset)
		: base(data.Position + offset)
	{
		small = data.Bool("small", false);
		Collider = new Hitbox(14f, 14f, -7f, -7f);
		Add(new PlayerCollider(OnPlayer));
	}

	private void OnPlayer(Player player)
	{
		ArcadeController.StrawberryTemp += small ? 1 : 10;
		Audio.Play("event:/game/general/strawberry_get", Position);
		RemoveSelf();
	}
}
