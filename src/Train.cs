using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's train on the track: an engine (TrainEngine), its carriages (TrainCarriage) and a
/// lookahead probe (a TrainCarriage on layer "TrainLookahead") that runs ahead of it. It follows
/// the buffer along the track, aiming to stay Game.GetTrainTargetDistanceBehind() behind it, and
/// crashes if it catches it. It stops for pickups and dropoffs, and reverses after a continue.
/// Positions are distances along the track (TrackList); the front is the engine's nose.
/// </summary>
public class Train : MonoBehaviour
{
	public enum e_trainState
	{
		Normal,
		StoppingForPickup,
		StoppingForDropoff,
		Crashed,
		StartingToReverse,
		Reversing,
		StoppingReversing
	}

	public enum e_bubbleType
	{
		None,
		Fuel,
		Repair,
		Full,
		AboutToCrash,
		AvertedCrash,
		Crashed
	}

	// Scene: seconds each passenger takes to board / to get off (Game flies them that long).
	public float pickupStopTimePerPassenger = 0.5f;
	public float dropoffStopTimePerPassenger = 0.5f;

	// Distance along the track from one car's centre to the next.
	public float carriageSpacing = 2f;
	// How far ahead of the front the lookahead runs (it stays 1 unit short of the buffer).
	public float lookaheadDistance = 20f;
	// Speed factor on Game's base speed for how far the train is behind its target distance
	// (negative: too close). It never stops, so it runs into a buffer that has stopped.
	public RangeMap distanceErrorToSpeedFactor = new RangeMap(-4f, 4f, 0.5f, 1.5f);
	// Units per second per second when speeding up / slowing down to a stop.
	public float acceleration = 4f;
	public float braking = 8f;

	// As Game's buffer: reverse at 3 units per second, ramping over 0.5 s.
	const float reverseSpeed = 3f;
	const float reverseRampTime = 0.5f;
	const float avertedCrashBubbleTime = 2f;

	public e_trainState trainState { get; private set; }
	float trainStateAge;

	public AudioSource trainOneShotAudioSource
	{
		get { return trainEngine.oneShotAudioSource; }
	}

	CLsaveData.OwnedTrain ownedTrain;
	GameObject engine;
	TrainEngine trainEngine;
	HandCar handCar;
	List<GameObject> carriages = new List<GameObject>();
	GameObject lookahead;

	float frontDistance;
	float speed;
	float stopTimer;

	float lookaheadPos;
	int numLookaheadCollisions;

	List<int> characterIDs = new List<int>();
	List<GameObject> handCarCharacters = new List<GameObject>();

	e_bubbleType bubbleType = e_bubbleType.None;
	GameObject bubble;
	float bubbleAge;

	void Awake()
	{
		lookahead = new GameObject("TrainLookahead");
		lookahead.layer = LayerMask.NameToLayer("TrainLookahead");
		lookahead.transform.SetParent(transform, true);
		BoxCollider box = lookahead.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = new Vector3(0f, 0.5f, 0f);
		box.size = new Vector3(0.5f, 1f, 0.5f);
		lookahead.AddComponent<TrainCarriage>();
	}

	/// <summary>
	/// Builds the engine and carriages of this train. No passengers.
	/// </summary>
	public void SetCurrentTrain(CLsaveData.OwnedTrain _ownedTrain)
	{
		ownedTrain = _ownedTrain;

		if(engine != null)
		{
			Object.Destroy(engine);
		}
		foreach(GameObject carriage in carriages)
		{
			Object.Destroy(carriage);
		}
		carriages.Clear();

		TrainTypes.TrainType trainType = ownedTrain.trainType;
		engine = Object.Instantiate(trainType.prefab_engine);
		engine.transform.SetParent(transform, true);
		trainEngine = engine.GetComponentInChildren<TrainEngine>();
		handCar = engine.GetComponentInChildren<HandCar>();
		// A train type without a carriage prefab (the hand car) carries its passengers on the engine.
		if(trainType.prefab_carriage != null)
		{
			for(int i = 0; i < ownedTrain.numCarriages; i++)
			{
				GameObject carriage = Object.Instantiate(trainType.prefab_carriage);
				carriage.transform.SetParent(transform, true);
				carriages.Add(carriage);
			}
		}

		characterIDs.Clear();
		foreach(GameObject character in handCarCharacters)
		{
			Object.Destroy(character);
		}
		handCarCharacters.Clear();

		// The bubble went with the old engine.
		bubble = null;
		bubbleType = e_bubbleType.None;
	}

	/// <summary>
	/// Puts the train's front at this distance along the track, stopped, in the Normal state.
	/// </summary>
	public void Reset(float _frontDistance)
	{
		frontDistance = _frontDistance;
		speed = 0f;
		SetTrainState(e_trainState.Normal, 0f);
		lookaheadPos = frontDistance;
		numLookaheadCollisions = 0;
		SetBubbleType(e_bubbleType.None);
		StopTrainSound();
		positionObjects();
	}

	public void SetTrainState(e_trainState state, float age)
	{
		trainState = state;
		trainStateAge = age;
		stopTimer = 0f;
	}

	public void _Update(float d)
	{
		trainStateAge += d;
		TrackList trackList = Game.GetInstance().trackList;

		switch(trainState)
		{
			case e_trainState.Normal:
				float distanceError = GetFrontDistanceFromBuffer() - Game.GetInstance().GetTrainTargetDistanceBehind();
				float targetSpeed = Game.GetInstance().GetBufferAndBaseTrainSpeed() * distanceErrorToSpeedFactor.ValueForInput(distanceError);
				speed = Mathf.MoveTowards(speed, targetSpeed, acceleration * d);
				break;

			case e_trainState.StoppingForPickup:
			case e_trainState.StoppingForDropoff:
				speed = Mathf.MoveTowards(speed, 0f, braking * d);
				if(speed <= 0f)
				{
					// Once stopped, one passenger boards (or gets off) every stop time per passenger,
					// the first at once, until Game says the stop is over.
					stopTimer -= d;
					if(stopTimer <= 0f)
					{
						bool done;
						if(trainState == e_trainState.StoppingForPickup)
						{
							stopTimer += pickupStopTimePerPassenger;
							done = Game.GetInstance().OnTrainDoPickup();
						}
						else
						{
							stopTimer += dropoffStopTimePerPassenger;
							done = Game.GetInstance().OnTrainDoDropoff();
						}
						if(done)
						{
							SetTrainState(e_trainState.Normal, 0f);
						}
					}
				}
				break;

			case e_trainState.StartingToReverse:
				speed = CLutil.MapRange_clamp(trainStateAge, 0f, reverseRampTime, 0f, -reverseSpeed);
				if(trainStateAge >= reverseRampTime)
				{
					SetTrainState(e_trainState.Reversing, 0f);
				}
				break;

			case e_trainState.Reversing:
				speed = -reverseSpeed;
				break;

			case e_trainState.StoppingReversing:
				speed = CLutil.MapRange_clamp(trainStateAge, 0f, reverseRampTime, -reverseSpeed, 0f);
				if(trainStateAge >= reverseRampTime)
				{
					SetTrainState(e_trainState.Normal, 0f);
				}
				break;

			case e_trainState.Crashed:
				speed = 0f;
				break;
		}

		frontDistance += speed * d;

		// Catching the buffer is a crash.
		if(speed > 0f && frontDistance >= trackList.GetBufferDistance())
		{
			frontDistance = trackList.GetBufferDistance();
			speed = 0f;
			SetTrainState(e_trainState.Crashed, 0f);
		}

		lookaheadPos = Mathf.Max(frontDistance, Mathf.Min(frontDistance + lookaheadDistance, trackList.GetBufferDistance() - 1f));

		if(bubbleType == e_bubbleType.AvertedCrash)
		{
			bubbleAge += d;
			if(bubbleAge >= avertedCrashBubbleTime)
			{
				SetBubbleType(e_bubbleType.None);
			}
		}

		if(speed != 0f && !trainEngine.loopingAudioSource.isPlaying)
		{
			trainEngine.loopingAudioSource.Play();
		}
		else if(speed == 0f && trainEngine.loopingAudioSource.isPlaying)
		{
			trainEngine.loopingAudioSource.Stop();
		}

		positionObjects();
	}

	public void StopTrainSound()
	{
		trainEngine.loopingAudioSource.Stop();
	}

	// Positions along the track

	public float GetFrontDistanceFromStart()
	{
		return frontDistance;
	}

	public float GetFrontDistanceFromBuffer()
	{
		return Game.GetInstance().trackList.GetBufferDistance() - frontDistance;
	}

	public Vector3 GetFrontPos()
	{
		Vector3 pos;
		Quaternion rot;
		Game.GetInstance().trackList.GetPositionAndRotationAtDistance(frontDistance, out pos, out rot);
		return pos;
	}

	public float GetFrontZ()
	{
		return GetFrontPos().z;
	}

	public int GetFrontTrackSegmentNum()
	{
		return Game.GetInstance().trackList.GetTrackSegmentNumAtDistance(frontDistance);
	}

	public void GetTrainPositionAndRotation(out Vector3 pos, out float rot)
	{
		Quaternion q;
		Game.GetInstance().trackList.GetPositionAndRotationAtDistance(frontDistance, out pos, out q);
		rot = q.eulerAngles.y;
	}

	public Transform GetFirstCarriageTransform()
	{
		if(carriages.Count > 0)
		{
			return carriages[0].transform;
		}
		return engine.transform;
	}

	// Lookahead

	public int GetLookaheadTrackSegmentNum()
	{
		return Game.GetInstance().trackList.GetTrackSegmentNumAtDistance(lookaheadPos);
	}

	public void MoveLookaheadBackward(float amount)
	{
		lookaheadPos -= amount;
		positionObjects();
	}

	public void OnLookaheadCollisionStart()
	{
		numLookaheadCollisions++;
	}

	public void OnLookaheadCollisionEnd()
	{
		// Reset zeroes the count during a contact (the buffer's, as a level loads), whose end comes after.
		numLookaheadCollisions = Mathf.Max(numLookaheadCollisions - 1, 0);
	}

	/// <summary>
	/// How far ahead the train would run into itself: the lookahead's distance from the front while
	/// it touches one of this train's own cars (a loop crossing its track), otherwise 99999. Other
	/// things the lookahead meets (character groups) are no danger.
	/// </summary>
	public float GetLookaheadCollisionDistanceFromTrain()
	{
		if(numLookaheadCollisions > 0)
		{
			Vector3 lookaheadPosition = lookahead.transform.position;
			if(isNear(engine, lookaheadPosition))
			{
				return lookaheadPos - frontDistance;
			}
			foreach(GameObject carriage in carriages)
			{
				if(isNear(carriage, lookaheadPosition))
				{
					return lookaheadPos - frontDistance;
				}
			}
		}
		return 99999f;
	}

	bool isNear(GameObject car, Vector3 pos)
	{
		Vector3 dif = car.transform.position - pos;
		dif.y = 0f;
		return dif.magnitude < carriageSpacing;
	}

	// Passengers

	public int GetMaxPassengers()
	{
		return ownedTrain.trainType.seatsPerCarriage * ownedTrain.numCarriages;
	}

	public int GetNumPassengers()
	{
		return characterIDs.Count;
	}

	public int GetNumSpaces()
	{
		return GetMaxPassengers() - characterIDs.Count;
	}

	public void AddPassenger(int characterID)
	{
		characterIDs.Add(characterID);
		// A hand car shows its riders on its two seats.
		if(handCar != null && characterIDs.Count <= 2)
		{
			Transform locator = (characterIDs.Count == 1) ? handCar.characterLocator1 : handCar.characterLocator2;
			GameObject prefab = GameManager.GetInstance().characterTypes.GetCharacter(characterID).prefab;
			GameObject character = Object.Instantiate(prefab, locator.position, locator.rotation);
			character.transform.SetParent(locator, true);
			handCarCharacters.Add(character);
		}
	}

	/// <summary>
	/// Takes off the passenger who boarded last and returns their character ID.
	/// </summary>
	public int RemovePassenger()
	{
		int characterID = characterIDs[characterIDs.Count - 1];
		characterIDs.RemoveAt(characterIDs.Count - 1);
		if(handCarCharacters.Count > characterIDs.Count)
		{
			Object.Destroy(handCarCharacters[handCarCharacters.Count - 1]);
			handCarCharacters.RemoveAt(handCarCharacters.Count - 1);
		}
		return characterID;
	}

	// Bubble

	public e_bubbleType GetBubbleType()
	{
		return bubbleType;
	}

	/// <summary>
	/// Shows a bubble above the engine, from Game's bubble prefabs: happy for an averted crash (it
	/// goes after 2 s), sad for a crash, unhappy for the rest (fuel, repair, full, about to crash).
	/// </summary>
	public void SetBubbleType(e_bubbleType type)
	{
		if(type == bubbleType)
		{
			return;
		}
		bubbleType = type;
		bubbleAge = 0f;
		if(bubble != null)
		{
			Object.Destroy(bubble);
			bubble = null;
		}

		Game game = Game.GetInstance();
		GameObject prefab;
		switch(type)
		{
			case e_bubbleType.None: prefab = null; break;
			case e_bubbleType.AvertedCrash: prefab = game.prefab_bubble_happy; break;
			case e_bubbleType.Crashed: prefab = game.prefab_bubble_sad; break;
			default: prefab = game.prefab_bubble_unhappy; break;
		}
		if(prefab != null)
		{
			bubble = Object.Instantiate(prefab);
			bubble.transform.SetParent(engine.transform, false);
			bubble.transform.localPosition = new Vector3(0f, 2f, 0f);
		}
	}

	// Objects

	void positionObjects()
	{
		TrackList trackList = Game.GetInstance().trackList;
		Vector3 pos;
		Quaternion rot;

		trackList.GetPositionAndRotationAtDistance(frontDistance - (carriageSpacing / 2f), out pos, out rot);
		engine.transform.position = pos;
		engine.transform.rotation = rot;
		for(int i = 0; i < carriages.Count; i++)
		{
			trackList.GetPositionAndRotationAtDistance(frontDistance - (carriageSpacing * (i + 1.5f)), out pos, out rot);
			carriages[i].transform.position = pos;
			carriages[i].transform.rotation = rot;
		}

		trackList.GetPositionAndRotationAtDistance(lookaheadPos, out pos, out rot);
		lookahead.transform.position = pos;
		lookahead.transform.rotation = rot;

		// Steam (a child named "Steam" of the engine, if it has one) only while running.
		Transform steam = engine.transform.Find("Steam");
		if(steam != null)
		{
			steam.gameObject.SetActive(!Game.GetInstance().noSteam && trainState != e_trainState.Crashed);
		}
	}
}
