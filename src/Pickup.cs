using UnityEngine;

/// <summary>
/// A coin or box on the track (on Game's prefab_pickup_coin / prefab_pickup_box, which Ground.Awake
/// places). Needs a trigger collider on the same GameObject (a SphereCollider or BoxCollider with
/// isTrigger set). When the train engine (layer "TrainEngine") reaches it, Game collects it.
/// </summary>
public class Pickup : MonoBehaviour
{
	public enum PickupType
	{
		Money,		// a coin: pays the coin multiplier
		Special,	// a box: one prize spin
	}

	// Scene: Money on the coin prefab, Special on the box prefab.
	public PickupType pickupType;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerMask.NameToLayer("TrainEngine"))
		{
			Game.GetInstance().OnPickupCollision(this);
		}
	}
}
