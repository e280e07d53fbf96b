/*
 * On Awake, publishes its inspector colors to the static accessibleColor and the shared
 * access-view palette; the last instance awakened wins.
 */
using UnityEngine;

public class WorldMap2DView : WorldMapView
{
	public static Color accessibleColor = Color.white;
	public Color inaccessible = Color.gray;
	public Color accessible = Color.white;
	public Color selected = new Color(1f, 0.8f, 0f);

	private void Awake()
	{
		accessibleColor = accessible;
		WorldMap2DSetAccessView.SetColors(inaccessible, accessible, selected);
	}
}
