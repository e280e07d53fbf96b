/*
 * Fills a small panel describing one event on a map edge. It shows the text and event type, shows
 * the dice result only when it is positive, and turns the background blue when the event was
 * chosen. `SetDepth` puts the background at the given depth and every other widget one above it.
 */
using UnityEngine;

public class WorldMapEdgeInfoEventView : MonoBehaviour {

	// Prefab stuff
	public UIWidget background;
	public UILabel label;
	public UILabel numberLabel;
	public UILabel diceRolled;
	public UISprite lineSprite;

	public void Setup(string _eventType, string _text, int _diceRolled, bool _chosen) {
		if(label != null) {
			label.text = _text;
		}
		if(numberLabel != null) {
			numberLabel.text = _eventType;
		}
		if(diceRolled != null) {
			// A zero or negative roll hides the dice label, though its text is still written.
			NGUITools.SetActive(diceRolled.gameObject, _diceRolled > 0);
			diceRolled.text = _diceRolled.ToString();
		}
		if(_chosen) {
			background.color = Color.blue;
		}
	}

	public void SetDepth(int _value) {
		if(background != null) {
			background.depth = _value;
			// Without a background, the other widgets take the given depth itself.
			_value++;
		}
		if(label != null) {
			label.depth = _value;
		}
		if(numberLabel != null) {
			numberLabel.depth = _value;
		}
		if(lineSprite != null) {
			lineSprite.depth = _value;
		}
		if(diceRolled != null) {
			diceRolled.depth = _value;
		}
	}


}
