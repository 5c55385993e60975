/*
 * Component holding one ground type's prefab list, ambience clip and two prefab indices.
 */
using UnityEngine;

public class GroundTypeData : MonoBehaviour {
	
	public int			emptyPrefabNum;
	public int			tutorialPrefabNum;
	
	public AudioClip	ambienceClip;
	
	public GroundData.GroundPrefab[] groundPrefabs;
}
