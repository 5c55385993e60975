using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track: a list of segments, each one 2-unit ground cell from edge to edge (straight, or a
/// quarter turn of radius 1), laid from Game's track prefabs or joined from a ground piece's fixed
/// track (TrackLocators). Directions: 0 up (+z), 1 right (+x), 2 down (-z), 3 left (-x).
/// Distances along the track are measured from the start position, 2 per segment, and segment
/// numbers count from the first segment ever laid, so both stay valid when old track is removed.
/// Also moves the buffer, the end-stop the player steers: it runs along the track and up to a given
/// distance past its end, and back along it (taking the track ahead with it) when reversing.
/// </summary>
public class TrackList : MonoBehaviour
{
	// Scene: the buffer object. Layer "Buffer", a trigger collider lying just ahead of its origin
	// (its forward is the track direction), and an Animator that plays while the buffer moves.
	public GameObject buffer;

	const float segmentLength = 2f;

	class TrackSegment
	{
		public Vector3 startPos;
		public int startDir;
		public int endDir;
		public GameObject instance;			// the laid prefab; null for fixed track
		public TrackLocators fixedTrack;	// the fixed track it belongs to; null for laid track
	}

	List<TrackSegment> segments = new List<TrackSegment>();
	int firstSegmentNum;

	Vector3 startPos;
	Vector3 trackEndPos;
	int trackEndDir;

	float bufferDistance;

	public void Reset()
	{
		foreach(TrackSegment segment in segments)
		{
			if(segment.instance != null)
			{
				Object.Destroy(segment.instance);
			}
		}
		segments.Clear();
		firstSegmentNum = 0;
	}

	/// <summary>
	/// Where the first segment will start, heading up.
	/// </summary>
	public void SetStartPos(Vector3 pos)
	{
		startPos = pos;
		trackEndPos = pos;
		trackEndDir = 0;
	}

	public float GetStartZ()
	{
		return startPos.z;
	}

	/// <summary>
	/// Lays a piece at the end without any check (the start straight).
	/// </summary>
	public void AddTrackPrefab(GameObject prefab)
	{
		addSegment(trackEndDir, endDirForPrefab(prefab), prefab, null);
	}

	/// <summary>
	/// Lays a player's piece at the end, unless track already starts where the piece would end
	/// (the piece would run onto existing track). True if it was laid.
	/// </summary>
	public bool TryToAddTrack(GameObject prefab)
	{
		int endDir = endDirForPrefab(prefab);
		if(DoesAnyTrackStartAtPosition(segmentEndPos(trackEndPos, trackEndDir, endDir)))
		{
			return false;
		}
		addSegment(trackEndDir, endDir, prefab, null);
		return true;
	}

	/// <summary>
	/// Joins the fixed track after the end (which Game has matched to its pathStart).
	/// </summary>
	public void AddFixedTrack(TrackLocators trackLocators)
	{
		List<Transform> points = new List<Transform>();
		points.Add(trackLocators.pathStart.transform);
		foreach(GameObject point in trackLocators.pathPoints)
		{
			points.Add(point.transform);
		}
		points.Add(trackLocators.pathEnd.transform);

		for(int i = 1; i < points.Count; i++)
		{
			int fromDir = directionForAngle(points[i-1].eulerAngles.y);
			int toDir = directionForAngle(points[i].eulerAngles.y);
			if(fromDir == toDir)
			{
				int numCells = Mathf.RoundToInt((points[i].position - points[i-1].position).magnitude / segmentLength);
				for(int j = 0; j < numCells; j++)
				{
					addSegment(trackEndDir, trackEndDir, null, trackLocators);
				}
			}
			else
			{
				addSegment(trackEndDir, toDir, null, trackLocators);
			}
		}
	}

	public bool IsFixedTrack(int segmentNum)
	{
		return segments[segmentNum - firstSegmentNum].fixedTrack != null;
	}

	public int GetNumTrackSegments()
	{
		return firstSegmentNum + segments.Count;
	}

	public void RemoveLastTrackInstance()
	{
		TrackSegment segment = segments[segments.Count - 1];
		if(segment.instance != null)
		{
			Object.Destroy(segment.instance);
		}
		segments.RemoveAt(segments.Count - 1);
		trackEndPos = segment.startPos;
		trackEndDir = segment.startDir;
	}

	/// <summary>
	/// Removes the oldest segments while they lie wholly before z.
	/// </summary>
	public void RemoveTrackBeforeZ(float z)
	{
		while(segments.Count > 1
			&& segments[0].startPos.z < z
			&& segmentEndPos(segments[0].startPos, segments[0].startDir, segments[0].endDir).z < z)
		{
			if(segments[0].instance != null)
			{
				Object.Destroy(segments[0].instance);
			}
			segments.RemoveAt(0);
			firstSegmentNum++;
		}
	}

	public bool DoesAnyTrackStartAtPosition(Vector3 pos)
	{
		foreach(TrackSegment segment in segments)
		{
			Vector3 dif = segment.startPos - pos;
			dif.y = 0f;
			if(dif.magnitude < 0.1f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The centre of the cell the next piece goes into (the cell ahead of the track end), which is
	/// where Game's move checks start from, and the last segment's number.
	/// </summary>
	public void GetTrackCoordsAndDirection(out float x, out float z, out int segmentNum)
	{
		Vector3 next = trackEndPos + directionVector(trackEndDir);
		x = next.x;
		z = next.z;
		segmentNum = GetNumTrackSegments() - 1;
	}

	public int GetTrackEndDirection()
	{
		return trackEndDir;
	}

	public void GetTrackEndPositionAndRotation(out Vector3 pos, out float rot)
	{
		pos = trackEndPos;
		rot = trackEndDir * 90f;
	}

	public float GetTrackEndZ()
	{
		return trackEndPos.z;
	}

	// Buffer

	public void MoveBufferToEndOfTrack()
	{
		bufferDistance = GetTrackEndDistance();
		SetTrackEndPos();
	}

	public void ResetBufferDistance(float distance)
	{
		bufferDistance = distance;
	}

	/// <summary>
	/// Moves the buffer on by amount, but no further than maxDistancePastEnd past the track end.
	/// </summary>
	public void MoveBufferForward(float amount, float maxDistancePastEnd)
	{
		bufferDistance = Mathf.Max(bufferDistance, Mathf.Min(bufferDistance + amount, GetTrackEndDistance() + maxDistancePastEnd));
	}

	/// <summary>
	/// Moves the buffer back along the track and takes away the track ahead of it. Fixed track goes
	/// only as a whole, once the buffer is back before its start.
	/// </summary>
	public void MoveBufferBackward(float amount)
	{
		bufferDistance = Mathf.Max(bufferDistance - amount, firstSegmentNum * segmentLength);
		while(segments.Count > 1)
		{
			int last = segments.Count - 1;
			float lastStartDistance = (firstSegmentNum + last) * segmentLength;
			if(lastStartDistance < bufferDistance)
			{
				break;
			}
			if(segments[last].fixedTrack != null)
			{
				int first = last;
				while(first > 0 && segments[first-1].fixedTrack == segments[last].fixedTrack)
				{
					first--;
				}
				if((firstSegmentNum + first) * segmentLength < bufferDistance)
				{
					break;
				}
			}
			RemoveLastTrackInstance();
		}
	}

	public bool HasBufferPassedEnd()
	{
		return bufferDistance > GetTrackEndDistance();
	}

	public float GetBufferDistancePastEnd()
	{
		return bufferDistance - GetTrackEndDistance();
	}

	public Vector3 GetBufferPos()
	{
		Vector3 pos;
		Quaternion rot;
		GetPositionAndRotationAtDistance(bufferDistance, out pos, out rot);
		return pos;
	}

	/// <summary>
	/// Puts the buffer object where the buffer is now.
	/// </summary>
	public void SetTrackEndPos()
	{
		Vector3 pos;
		Quaternion rot;
		GetPositionAndRotationAtDistance(bufferDistance, out pos, out rot);
		buffer.transform.position = pos;
		buffer.transform.rotation = rot;
	}

	public void SetBufferAnimating(bool animating)
	{
		buffer.GetComponent<Animator>().enabled = animating;
	}

	// Used by Train

	public float GetBufferDistance()
	{
		return bufferDistance;
	}

	public float GetTrackEndDistance()
	{
		return GetNumTrackSegments() * segmentLength;
	}

	public int GetTrackSegmentNumAtDistance(float distance)
	{
		return Mathf.FloorToInt(distance / segmentLength);
	}

	/// <summary>
	/// The point at a distance along the track, facing along it. Before the first remaining segment
	/// and past the end the track is taken as running straight on.
	/// </summary>
	public void GetPositionAndRotationAtDistance(float distance, out Vector3 pos, out Quaternion rot)
	{
		float local = distance - (firstSegmentNum * segmentLength);
		int i = Mathf.FloorToInt(local / segmentLength);
		Vector3 heading;
		if(segments.Count == 0 || i >= segments.Count)
		{
			heading = directionVector(trackEndDir);
			pos = trackEndPos + heading * (local - (segments.Count * segmentLength));
		}
		else if(i < 0)
		{
			heading = directionVector(segments[0].startDir);
			pos = segments[0].startPos + heading * local;
		}
		else
		{
			TrackSegment segment = segments[i];
			float t = (local - (i * segmentLength)) / segmentLength;
			Vector3 f0 = directionVector(segment.startDir);
			if(segment.startDir == segment.endDir)
			{
				heading = f0;
				pos = segment.startPos + f0 * (t * segmentLength);
			}
			else
			{
				// A quarter circle of radius 1 around the corner of the cell on the inside of the turn.
				Vector3 f1 = directionVector(segment.endDir);
				float angle = t * Mathf.PI / 2f;
				heading = f0 * Mathf.Cos(angle) + f1 * Mathf.Sin(angle);
				pos = segment.startPos + f1 - f1 * Mathf.Cos(angle) + f0 * Mathf.Sin(angle);
			}
		}
		rot = Quaternion.LookRotation(heading);
	}

	// Segments

	void addSegment(int startDir, int endDir, GameObject prefab, TrackLocators fixedTrack)
	{
		TrackSegment segment = new TrackSegment();
		segment.startPos = trackEndPos;
		segment.startDir = startDir;
		segment.endDir = endDir;
		segment.fixedTrack = fixedTrack;
		if(prefab != null)
		{
			// Track prefabs have their origin on the start edge and point along +z.
			segment.instance = Object.Instantiate(prefab, trackEndPos, Quaternion.Euler(0f, startDir * 90f, 0f));
			segment.instance.transform.SetParent(Game.GetInstance().trackParent, true);
		}
		segments.Add(segment);

		trackEndPos = segmentEndPos(trackEndPos, startDir, endDir);
		trackEndDir = endDir;
	}

	int endDirForPrefab(GameObject prefab)
	{
		Game game = Game.GetInstance();
		if(prefab == game.prefab_track_left_1)
		{
			return (trackEndDir + 3) % 4;
		}
		if(prefab == game.prefab_track_right_1)
		{
			return (trackEndDir + 1) % 4;
		}
		return trackEndDir;
	}

	static Vector3 segmentEndPos(Vector3 start, int startDir, int endDir)
	{
		if(startDir == endDir)
		{
			return start + directionVector(startDir) * segmentLength;
		}
		return start + directionVector(startDir) + directionVector(endDir);
	}

	static Vector3 directionVector(int dir)
	{
		switch(dir)
		{
			case 0: return new Vector3(0f, 0f, 1f);
			case 1: return new Vector3(1f, 0f, 0f);
			case 2: return new Vector3(0f, 0f, -1f);
			default: return new Vector3(-1f, 0f, 0f);
		}
	}

	static int directionForAngle(float angle)
	{
		return ((Mathf.RoundToInt(angle / 90f) % 4) + 4) % 4;
	}
}
