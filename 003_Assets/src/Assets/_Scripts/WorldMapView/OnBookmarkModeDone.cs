// Called when a mission's bookmark on a map node has finished its mode change.
public delegate void OnBookmarkModeDone(Mission _mission);
