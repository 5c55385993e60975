/*
 * Slides a barge sideways into a lane once the laid track comes close enough, then opens its gate
 * and makes the ground walkable there. Start draws the lane and speed from the barge's creation
 * order, taken from a shared counter on Game. Update waits for the track end to come within
 * triggerDistanceZ, then eases x toward the lane, firing each sound, animation and walkability
 * step as the distance crosses its threshold.
 */
using UnityEngine;

public class Barge : MonoBehaviour
{
    public float triggerDistanceZ = 18.0f;
    public float soundTriggerDistanceX   =  4.0f;
    public float animTriggerDistanceX = 2.0f;
    public float crossableDistanceX = 0.1f;
    
    public float minSpeed = 3.0f;
    public float maxSpeed = 7.0f;

    public GameObject targetMarker;
    public AudioClip arriveSound;
    public AudioClip gateOpenSound;

    private bool started;
    private int targetX;
    private float currentSpeed;
    private float targetSpeed;
    private bool showTargetMarker;

    // Use this for initialization
    void Start ()
    {
        started      = false;
        currentSpeed = 0;

        // 0 for the first barge created, 1 for the second, and so on; the value picks the lane and
        // speed spread below.
        int bargeIndex = Game.GetInstance().GetAndIncrementNumBarges();

        if (bargeIndex == 0)
        {
            targetX     = 0;
            targetSpeed = maxSpeed;
            showTargetMarker = true;
        }
        else if (bargeIndex == 1)
        {
            // Integer Random.Range excludes its max, so this picks -2..1 and doubles it, giving x
            // of -4, -2, 0 or 2.
            targetX     = Mathf.RoundToInt(Random.Range (-2, 2) * 2);
            targetSpeed = Random.Range ((minSpeed + maxSpeed) / 2.0f, maxSpeed);
            showTargetMarker = true;
        }
        else
        {
            // Picks -3..1 and doubles it, giving x of -6, -4, -2, 0 or 2; of these barges only
            // index 2 still shows a marker.
            targetX     = Mathf.RoundToInt(Random.Range (-3, 2) * 2);
            targetSpeed = Random.Range (minSpeed, maxSpeed);
            showTargetMarker = (bargeIndex < 3);
        }

        if(targetMarker != null)
        {
            // Kept hidden until Update starts the barge and places the marker at targetX.
            targetMarker.SetActive(false);
        }
    }
    
    // Update is called once per frame
    void Update ()
    {
        // A barge at z=100 with triggerDistanceZ 18 starts once the track end reaches 82 or
        // beyond.
        if(!started && (Game.GetInstance().trackList.GetTrackEndZ() >= transform.position.z - triggerDistanceZ))
        {
            if(targetMarker != null && showTargetMarker)
            {   
                Vector3 position = targetMarker.transform.position;
                position.x = targetX;
                targetMarker.transform.position = position;
                targetMarker.SetActive(true);
            }

            started = true;
        }

	    if(started)
	    {
	        Vector3 position = transform.position;
	        if(position.x != targetX)
            {
                float previousXDistFromTarget = Mathf.Abs(position.x - targetX);

                // currentSpeed carries the velocity between frames, and targetSpeed caps it during
                // the 0.5 s ease.
                position.x = Mathf.SmoothDamp(
                    position.x, 
                    targetX, 
                    ref currentSpeed, 
                    0.5f, 
                    targetSpeed
                );
                transform.position = position;

                float currentXDistFromTarget = Mathf.Abs(position.x - targetX);

                // Each check fires once, on the frame the distance first drops past its threshold;
                // for example, going from 4.3 to 3.9 plays the arrive sound.
                if(previousXDistFromTarget > soundTriggerDistanceX && currentXDistFromTarget <= soundTriggerDistanceX && arriveSound != null)
                {
                    GetComponent<AudioSource>().PlayOneShot(arriveSound);                        
                }

                if(previousXDistFromTarget > animTriggerDistanceX && currentXDistFromTarget <= animTriggerDistanceX)
                {
                    if(gateOpenSound != null)
                    {
                        GetComponent<AudioSource>().PlayOneShot(gateOpenSound);
                    }
                    
                    GetComponent<Animator>().SetBool("open", true);  
                }

                if(previousXDistFromTarget > crossableDistanceX && currentXDistFromTarget <= crossableDistanceX)
                {
                    // Within crossableDistanceX the barge counts as in place, so the parent Ground
                    // becomes walkable at its position and the marker is hidden.
                    GetComponentInParent<Ground>().MakeGroundWalkableAt(transform.position.x, transform.position.z);
                    
                    if(targetMarker != null)
                    {
                        targetMarker.SetActive(false);
                    }
                }
	        }
        }
    }
}
