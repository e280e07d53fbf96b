public delegate void OnBookmarkModeDone(Mission mission);
