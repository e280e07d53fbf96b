/*
 * Holds the scene references for one ranking row: position and its change, name, most used ship,
 * flag, wins, win ratio and points.
 */
using UnityEngine;

public class LeaguesLineWidget : MonoBehaviour {
	
	public UILabel positionLabel;
	public UILabel positionDeltaLabel;
	public UISprite positionArrowSprite;
	public UILabel 	nameLabel;
	public UILabel	mostUsedShipLabel;
	public UITexture countryFlagTexture;	
	public UILabel battleWinsLabel;
	public UILabel battleWinsRatioLabel;
	public UILabel rankingPointsLabel;	
	public UISprite backgroundSprite;
}
