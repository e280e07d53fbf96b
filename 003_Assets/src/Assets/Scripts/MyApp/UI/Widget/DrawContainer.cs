/*
 * Returns this object's container rect from MyUtils.GetContainerRect with the local-position flag
 * set.
 */
using UnityEngine;

public class DrawContainer : MonoBehaviour 
{
	public Rect GetRect()
	{
        return MyUtils.GetContainerRect(gameObject, true);
	}
}
