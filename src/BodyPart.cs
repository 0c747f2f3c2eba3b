using UnityEngine;

/// <summary>
/// Marks a head prefab as a part the player can win: PrefabFactory.RandomHeadOrClothingId only
/// draws from head entries that carry one.
/// </summary>
public class BodyPart : MonoBehaviour {
}
