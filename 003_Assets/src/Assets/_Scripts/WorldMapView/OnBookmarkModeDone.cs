/// <summary>
/// Called with the mission once a node's bookmark mode change finishes.
/// </summary>
public delegate void OnBookmarkModeDone(Mission _mission);
