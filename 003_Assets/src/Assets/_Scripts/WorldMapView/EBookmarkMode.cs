// How a mission's bookmark shows on a map node.
public enum EBookmarkMode { Hidden, Normal, PlayPresentation }
