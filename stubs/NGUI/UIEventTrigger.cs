// Stand-in for NGUI's UIEventTrigger: runs EventDelegate lists when its object gets NGUI messages.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;

    /// <summary>
    /// Only four lists exist; NGUI's trigger also has press, release, select, drag start, drag end
    /// and double-click lists.
    /// </summary>
    public List<EventDelegate> onHoverOver = new List<EventDelegate>();
    public List<EventDelegate> onHoverOut = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onDragOver = new List<EventDelegate>();

    void Run(List<EventDelegate> list)
    {
        if (current != null || !enabled) return;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = null;
        }
    }

    void OnHover(bool isOver)
    {
        Run(isOver ? onHoverOver : onHoverOut);
    }

    void OnClick()
    {
        Run(onClick);
    }

    void OnDragOver(GameObject go)
    {
        Run(onDragOver);
    }
}
