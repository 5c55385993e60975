using UnityEngine;

/// <summary>
/// Fixed (pre-placed) track in a ground piece. The path runs from pathStart through pathPoints to
/// pathEnd; each is a point on a cell edge whose forward (+z) is the heading leaving it. Between two
/// points with the same heading the track is straight (any whole number of 2-unit cells); where the
/// heading turns by 90 degrees the two points are one quarter turn apart (one cell). When laid track
/// ends on pathStart with the same heading, TrackList joins the fixed path after it. Game checks
/// the cell after each laid piece too, so the first cell of the fixed track must be walkable.
/// </summary>
public class TrackLocators : MonoBehaviour
{
	// Scene: where the fixed track starts (on a cell edge, facing along the track).
	public GameObject pathStart;
	// Scene: the cell edges between start and end where the track turns (may be empty).
	public GameObject[] pathPoints;
	// Scene: where the fixed track ends; laid track goes on from here.
	public GameObject pathEnd;
}
