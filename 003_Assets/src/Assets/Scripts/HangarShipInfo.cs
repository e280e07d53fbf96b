/*
 * Fills a hangar panel with one ship's icon, name, level, power and next-level number, then
 * re-anchors the power box and background to whichever label ends the visible row.
 */
using UnityEngine;
public class HangarShipInfo : MonoBehaviour
{
	public UITexture shipSpecialIcon;
	public UILabel shipName;
	public UILabel shipLevel;
	public UILabel nextLevel;
	public GameObject updateContainer;
	public UIWidget powerContainer;
	public UILabel powerValue;
	public UISprite background;
	public void SetShip(ShipData ship, int nextLevelValue)
	{
		string primarySpecialIcon = ship.GetPrimarySpecialIcon();
		this.shipSpecialIcon.mainTexture = (InstanceManager.AssetLoader.Load(primarySpecialIcon) as Texture);
		this.shipName.Tid = ship.shipDefinition.Get<string>("tidName");
		this.shipLevel.Tid = "TID_HANGAR_SHIP_LEVEL";
		// Parameter 0 of the level text is the definition's levelId.
		this.shipLevel.SetUParamText(0, ship.shipDefinition.Get<int>("levelId"), true);
		this.shipLevel.MarkAsChanged();
		this.powerValue.text = ship.GetShipPower().ToString();
		this.nextLevel.text = nextLevelValue.ToString();
		// Only -1 hides the upgrade block and anchors to the level label; any other value, even 0,
		// shows it.
		if (nextLevelValue == -1)
		{
			this.updateContainer.SetActive(false);
			this.powerContainer.leftAnchor.target = this.shipLevel.transform;
			this.background.rightAnchor.target = this.shipLevel.transform;
		}
		else
		{
			this.updateContainer.SetActive(true);
			this.powerContainer.leftAnchor.target = this.nextLevel.transform;
			this.background.rightAnchor.target = this.nextLevel.transform;
		}
		// Re-anchoring applies the new targets chosen above.
		this.background.ResetAndUpdateAnchors();
		this.powerContainer.ResetAndUpdateAnchors();
	}
	private void OnDestroy()
	{
		this.shipSpecialIcon.mainTexture = null;
		this.shipSpecialIcon = null;
		this.shipName = null;
		this.shipLevel = null;
		this.powerContainer = null;
		this.powerValue = null;
	}
}
