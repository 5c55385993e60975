using UnityEngine;

/// <summary>
/// Attached to the engine of the train as a way of detecting collisions
/// 
/// Requires a trigger collider
/// </summary>
public class TrainEngine : MonoBehaviour {
	public AudioSource loopingAudioSource;
	public AudioSource oneShotAudioSource;

	Collider collider;
	System.Collections.Generic.List<Collider> bufferBlockingColliders;
	void Start () {
		collider = GetComponent<Collider>();
		if (collider == null) {
			Debug.LogWarning(gameObject.name + " has a TrainEngine script but has no Collider");
		} else if (!collider.isTrigger) {
			Debug.LogWarning(gameObject.name + " has a TrainEngine script but its Collider isn't a trigger");
		}


		// Keeps the buffers that paused the train, so only their exits call RemoveBufferCollision.
		bufferBlockingColliders = new System.Collections.Generic.List<Collider>(3);
	}

	void OnTriggerEnter(Collider other) {
		int thisCollider_layer = gameObject.layer;
		int otherCollider_layer = other.gameObject.layer;

		Debug.Log(
			"<color=magenta>Object " + other.gameObject.name + " (layer " + LayerMask.LayerToName(otherCollider_layer) + ") collided with trigger object "
			+ gameObject.name + " (layer " + LayerMask.LayerToName(thisCollider_layer) + ")</color>"
		);

		// Any layer other than Buffer is logged and then ignored.
		if(otherCollider_layer == LayerMask.NameToLayer("Buffer")) {
			Debug.Log("The buffer collided with the train engine");
			// Check if they passed each other corner to corner - and if so, ignore it
			Transform trainTransform = gameObject.transform;
			Vector3 trainForwardsV3 = trainTransform.forward;
			Vector3 trainPosV3 = collider.bounds.center;
			Vector2 trainPosV2 = new Vector2(trainPosV3.x, trainPosV3.z);
			Vector2 trainForwardsV2 = new Vector2(trainForwardsV3.x, trainForwardsV3.z);

			Collider otherCollider = other.GetComponent<Collider>();

			Transform bufferTransform = other.gameObject.transform;
			Vector3 bufferForwardsV3 = bufferTransform.forward;
			Vector3 bufferPosV3 = otherCollider.bounds.center;
			Vector2 bufferPosV2 = new Vector2(bufferPosV3.x, bufferPosV3.z);
			Vector2 bufferForwardsV2= new Vector2(bufferForwardsV3.x, bufferForwardsV3.z);

			// Vector from the engine centre to the buffer centre on the ground plane (y is
			// dropped).
			Vector2 trainToBufferV2 = bufferPosV2 - trainPosV2;

			Debug.Log("Buffer at " + bufferPosV2 + " dir " + bufferForwardsV2);
			Debug.Log("Train at " + trainPosV2 + " dir " + trainForwardsV2);

			float trainBufferTransformAngle = Mathf.Abs(Vector2.Angle(trainForwardsV2, trainToBufferV2));
			float bufferTrainTransformAngle = Mathf.Abs(Vector2.Angle(bufferForwardsV2, -trainToBufferV2));

			float trainBufferFacingAngle = Mathf.Abs(Vector2.Angle(trainForwardsV2, bufferForwardsV2));

			Debug.Log("Train->Buffer " + trainBufferTransformAngle + " degrees, Buffer->Train = " + bufferTrainTransformAngle + " degrees, TrainDir->BufferDir " + trainBufferFacingAngle + " degrees");


			// If the buffer has much more than a "head on" collision, the train just rammed it
			if(bufferTrainTransformAngle > 150) {
				Debug.Log("Train ran into back of buffer - crash!");
				Game.GetInstance().OnTrainCollision(this);
			}

			// If the buffer is facing the opposite direction to the train, something's not right
			else if (trainBufferFacingAngle > 120) {
				Debug.Log("Train passing buffer corner to corner - doing nothing");
			}
			
			// If the angle between the train engine's centre next to buffer is advantageous for driving the train towards the buffer
			// Call it a crash
			else if (trainBufferTransformAngle < bufferTrainTransformAngle) {
				Debug.Log("Train hit buffer - crash!");
				Game.GetInstance().OnTrainCollision(this);
			}

			// Otherwise it hit the buffer!
			else {
				Debug.Log("Buffer hit train - should pause!");
				bufferBlockingColliders.Add(other);
				Game.GetInstance().AddBufferCollision();
			}
		} else {
			Debug.Log("Some other thing collided with the train engine - this shouldn't happen");
		}
    }

	void OnTriggerExit(Collider other) {
		int thisCollider_layer = gameObject.layer;
		int otherCollider_layer = other.gameObject.layer;

		Debug.Log(
			"<color=magenta>Object " + other.gameObject.name + " (layer " + LayerMask.LayerToName(otherCollider_layer) + ") stopped colliding with trigger object "
			+ gameObject.name + " (layer " + LayerMask.LayerToName(thisCollider_layer) + ")</color>"
		);

		if (otherCollider_layer == LayerMask.NameToLayer("Buffer")) {
			// Only buffers that were added on entry lower the count, so crashed or ignored
			// contacts leave it unchanged.
			if (bufferBlockingColliders.Remove(other)) {
				Debug.Log("Buffer no longer hitting train");
				Game.GetInstance().RemoveBufferCollision();
			}
		}else {
			Debug.Log("Something else no longer hitting train");
		}
    }
}
