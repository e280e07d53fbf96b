/// <summary>
/// Display states a node's mission bookmark can be switched to.
/// </summary>
public enum EBookmarkMode { Hidden, Normal, PlayPresentation }
