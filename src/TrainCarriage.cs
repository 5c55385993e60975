using UnityEngine;

/// <summary>
/// Attached to the carriage of the train as a way of detecting collisions
/// 
/// Requires a trigger collider
/// 
/// Expects the carriage layer to be called TrainCarriage (or TrainLookahead for the lookahead trigger)
/// </summary>
public class TrainCarriage : MonoBehaviour {
	/// <summary>
	/// Cached in Start and read for its bounds centre in OnTriggerEnter; if it is missing, only a
	/// warning is logged and the later bounds read fails.
	/// </summary>
	Collider collider;
	System.Collections.Generic.List<Collider> bufferBlockingColliders;
	void Start() {
		collider = GetComponent<Collider>();
		if (collider == null) {
			Debug.LogWarning(gameObject.name + " has a TrainCarriage script but has no Collider");
		} else if (!collider.isTrigger) {
			Debug.LogWarning(gameObject.name + " has a TrainCarriage script but its Collider isn't a trigger");
		}

		// Holds only the buffers that were counted as blocking, so OnTriggerExit calls
		// RemoveBufferCollision once for each AddBufferCollision.
		bufferBlockingColliders = new System.Collections.Generic.List<Collider>(3);
	}

	/// <summary>
	/// Layers are compared by number from NameToLayer, so the layer names must match exactly. A
	/// missing layer gives -1, and that branch never matches.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		int thisCollider_layer = gameObject.layer;
		int otherCollider_layer = other.gameObject.layer;

		if (thisCollider_layer == LayerMask.NameToLayer("TrainCarriage")) {
			if (otherCollider_layer == LayerMask.NameToLayer("TrainEngine")) {
				Debug.Log("Engine hit carriage");
				// If a train engine hits our carriage, they've hit forward into the back anyway

				// Check if they passed each other corner to corner - and if so, ignore it
				Transform carriageTransform = gameObject.transform;
				Vector3 carriageForwardsV3 = carriageTransform.forward;
				Vector3 carriagePosV3 = collider.bounds.center;
				// Drops height (y) so the angles are measured on the ground plane only.
				Vector2 carriagePosV2 = new Vector2(carriagePosV3.x, carriagePosV3.z);
				Vector2 carriageForwardsV2 = new Vector2(carriageForwardsV3.x, carriageForwardsV3.z);

				Collider otherCollider = other.GetComponent<Collider>();

				Transform trainTransform = other.gameObject.transform;
				Vector3 trainForwardsV3 = trainTransform.forward;
				Vector3 trainPosV3 = otherCollider.bounds.center;
				Vector2 trainPosV2 = new Vector2(trainPosV3.x, trainPosV3.z);
				Vector2 trainForwardsV2= new Vector2(trainForwardsV3.x, trainForwardsV3.z);

				// This points from the carriage to the train. So the carriage
				// angle is small when the train lies ahead of the carriage, and the train angle is
				// small when the carriage lies ahead of the train.
				Vector2 carriageToTrainV2 = trainPosV2 - carriagePosV2;

				Debug.Log("Train at " + trainPosV2 + " dir " + trainForwardsV2);
				Debug.Log("Carriage at " + carriagePosV2 + " dir " + carriageForwardsV2);

				// Vector2.Angle is unsigned and gives 0 to 180 degrees, so the Abs call never
				// changes the value.
				float carriageTrainTransformAngle = Mathf.Abs(Vector2.Angle(carriageForwardsV2, carriageToTrainV2));
				float trainCarriageTransformAngle = Mathf.Abs(Vector2.Angle(trainForwardsV2, -carriageToTrainV2));

				Debug.Log("Carriage->Train " + carriageTrainTransformAngle + " degrees, Train->Carriage = " + trainCarriageTransformAngle + " degrees");

				// Allow a bit of tilt, but only 20 degrees
				if (trainCarriageTransformAngle < 20 && carriageTrainTransformAngle < 20) {
					Debug.Log("Train passing carriage corner to corner - doing nothing");
				} else {
					Debug.Log("Train hit carriage - crash!");
					Game.GetInstance().OnTrainCollision(this);
				}

			} else if(otherCollider_layer == LayerMask.NameToLayer("Buffer")) {
				Debug.Log("Buffer hit carriage");
				// If a buffer hits us at the back, then the train will ram us forward
				// So we should check which direction the buffer hit us

				// Check if they passed each other corner to corner - and if so, ignore it
				Transform carriageTransform = gameObject.transform;
				Vector3 carriageForwardsV3 = carriageTransform.forward;
				Vector3 carriagePosV3 = collider.bounds.center;
				Vector2 carriagePosV2 = new Vector2(carriagePosV3.x, carriagePosV3.z);
				Vector2 carriageForwardsV2 = new Vector2(carriageForwardsV3.x, carriageForwardsV3.z);

				Collider otherCollider = other.GetComponent<Collider>();

				Transform bufferTransform = other.gameObject.transform;
				Vector3 bufferForwardsV3 = bufferTransform.forward;
				Vector3 bufferPosV3 = otherCollider.bounds.center;
				Vector2 bufferPosV2 = new Vector2(bufferPosV3.x, bufferPosV3.z);
				Vector2 bufferForwardsV2= new Vector2(bufferForwardsV3.x, bufferForwardsV3.z);

				Vector2 carriageToBufferV2 = bufferPosV2 - carriagePosV2;

				Debug.Log("Buffer at " + bufferPosV2 + " dir " + bufferForwardsV2);
				Debug.Log("Carriage at " + carriagePosV2 + " dir " + carriageForwardsV2);

				float carriageBufferTransformAngle = Mathf.Abs(Vector2.Angle(carriageForwardsV2, carriageToBufferV2));
				float bufferCarriageTransformAngle = Mathf.Abs(Vector2.Angle(bufferForwardsV2, -carriageToBufferV2));

				// Only the facing angle decides this case; the two position angles above are only
				// logged. For example, a buffer turned 150 degrees from the carriage is ignored,
				// and one turned 90 degrees pauses the train.
				float bufferCarriageFacingAngle = Mathf.Abs(Vector2.Angle(bufferForwardsV2, carriageForwardsV2));

				Debug.Log("Carriage->Buffer " + carriageBufferTransformAngle + " degrees, Buffer->Carriage = " + bufferCarriageTransformAngle + " degrees");

				// If the buffer is facing the opposite direction to the carriage, something's not right
				if (bufferCarriageFacingAngle > 120) {
					Debug.Log("Buffer passing carriage corner to corner - doing nothing");
				} else {
					Debug.Log("Buffer hit carriage - should pause!");
					// Each buffer entry adds one to Game's count, and the matching exit removes
					// it. A buffer that enters twice without leaving is added twice.
					bufferBlockingColliders.Add(other);
					Game.GetInstance().AddBufferCollision();
				}

			}
		} else if(thisCollider_layer == LayerMask.NameToLayer("TrainLookahead")) {
			// The lookahead only reports to Train and never affects the crash or pause state.
			GameManager.GetInstance().GetComponent<Train>().OnLookaheadCollisionStart();
		}
    }

	void OnTriggerExit(Collider other) {
		int thisCollider_layer = gameObject.layer;
		int otherCollider_layer = other.gameObject.layer;

		if (thisCollider_layer == LayerMask.NameToLayer("TrainCarriage")) {
			if (otherCollider_layer == LayerMask.NameToLayer("Buffer")) {
				// Remove returns false for buffers that were ignored on entry, so those never
				// lower Game's buffer count.
				if (bufferBlockingColliders.Remove(other)) {
					Debug.Log("Buffer no longer hitting carriage");
					Game.GetInstance().RemoveBufferCollision();

				} else {
					Debug.Log("Something else no longer hitting carriage");
				}
			} else {
				Debug.Log("Some other collision ended");
			}
		} else if (gameObject.layer == LayerMask.NameToLayer("TrainLookahead")) {
			GameManager.GetInstance().GetComponent<Train>().OnLookaheadCollisionEnd();
		}
    }
}
