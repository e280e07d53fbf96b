/*
 * Lays out a vertical list of option buttons under an optional title inside a speech-style
 * background. SetupOptions first empties the container and sizes the background for the rows plus
 * their gaps. It then re-derives the gap from the height the background sprite reports and places
 * the header and one instantiated prefab per option from the top down. The visibility helpers
 * switch the whole GameObject on and off.
 */
using UnityEngine;
using System.Collections.Generic;

//---------------------------------------------------------------------
// MissionsInfoView
//---------------------------------------------------------------------
// Mostra botons per a seleccionar missions de la tavern.
//---------------------------------------------------------------------
public class MissionsInfoView : MonoBehaviour
{    
    public SpeechBodyBackgroundView background;
    public GameObject header;
    public Transform container;
    public GameObject infoPrefab;

    //---------------------------------------------------------
	private void ClearGrid()
	{
		Transform t = container;
        while (t.childCount > 0)
        {
            Transform child = t.GetChild(0);
            // Detaching first matters because Destroy only takes effect at the end of the frame;
            // without it childCount would not drop and the loop would never end.
            child.parent = null;
            GameObject.Destroy( child.gameObject );
        }
	}
    //---------------------------------------------------------
    public void SetupOptions(string _title, List<SpeechOption> _options)
    {
		ClearGrid();

    	int i;
	    int optionsCount    = _options.Count;
	    int rowsCount       = optionsCount;
	    if (header != null)
	    {
	    	// The header, when assigned, counts as one extra row of the same height as an option.
	    	rowsCount++;
	    }

	    int elementHeight = 80;
        int gapSize = elementHeight / 5;
        GameObject containerObject = container.gameObject;

        int gapsPerElement = 3;
	    // There are three gaps above and three below the list, plus one between each pair of
	    // options; with 3 options and a header this gives 8 gaps, so the requested height is 4*80
	    // + 16*8 = 448.
	    int gapCount = gapsPerElement*2 + optionsCount - 1;
	    int totalHeight = rowsCount * elementHeight + gapSize*gapCount;
	    background.SetHeight(totalHeight);

	    // Recalculem 
   		UISprite bg = background.GetBaseSprite();
        // The gap is recomputed from the height the sprite reports after SetHeight rather than
        // from the requested one; with a 448 sprite this gives (448 - 320) / 8 = 16 again.
        int remainingHeight = bg.height - rowsCount * elementHeight;
        gapSize = remainingHeight / gapCount;

        // Integer division: the spacing actually used between rows is a third of the gap, 16 / 3 =
        // 5 here, and it applies between options as well as below the header.
        int headerGapSize = gapSize / gapsPerElement;

		GameObject child;
		Transform childTransform;
		Vector3 pos = Vector3.zero;
		SpeechBodyOptionView view;

	    // Comencem dibuixant des de dalt
		float posY      = (rowsCount * elementHeight + (rowsCount - 1) * headerGapSize) / 2;

		// POSICIONS DELS BOTONS
	    if (header != null)
	    {
	    	/// Update header's position and text.
	    	childTransform = header.transform;
	        // The header keeps its own x and is centred in the top row: posY begins at half the
	        // stacked height, (4*80 + 3*5) / 2 = 167 in the example, so its centre sits at 167 -
	        // 40 = 127.
	        pos.x = childTransform.localPosition.x;
	        pos.y = posY - elementHeight/2;
	        pos.z = 0;
	        childTransform.localPosition = pos;
	        // posY now marks the top of the next row: 127 - 40 - 5 = 82.
	        posY = pos.y - (elementHeight/2) - headerGapSize;

	        UILabel label = header.GetComponent<UILabel>();
	        // The title is applied only when the header carries a UILabel; otherwise the argument
	        // is ignored.
	        if (label != null)
	        {
		        label.text = _title;
	        }
	    }

        // Totes les altres opcions.
        for (i = 0; i < optionsCount; i++)
        {
            // Add a totally new object to this widget's collection.
	        child = NGUITools.AddChild(containerObject, infoPrefab);
	        // A null child is skipped without moving posY, so the following options close up.
	        if (child != null)
	        {
		        // Setup up view.
		        view = child.GetComponent<SpeechBodyOptionView>();
		        if (view != null)
		        {
		        	// Each view gets its option index and this panel's GameObject, and it is drawn
		        	// one depth above the background sprite so it renders over it.
		        	view.Setup(i, _options[i], this.gameObject);

		        	// Set Depth.
		        	view.SetDepth(bg.depth+1);
		        }
		        
		        // Update position.
		        childTransform = child.transform;
		        // Options are centred at x = 0, unlike the header, which keeps its x; in the
		        // example the three centres fall at 42, -43 and -128.
		        pos.x = 0;
		        pos.y = posY - elementHeight/2;
		        pos.z = 0;
		        childTransform.localPosition = pos;

		        posY -= elementHeight + headerGapSize;
	        }

		}
	}

	public void SetVisible(bool _value)
    {
        NGUITools.SetActive(this.gameObject, _value);
    }

    public void ToggleVisibility()
    {
        // Toggling reads the current active state through IsVisible and writes its inverse.
        NGUITools.SetActive(this.gameObject, !IsVisible());
    }

    public bool IsVisible()
    {
        return NGUITools.GetActive(this.gameObject);
    }

}
