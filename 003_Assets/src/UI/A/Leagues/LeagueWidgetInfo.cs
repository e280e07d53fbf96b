/*
 * Holds the scene references to the labels and sprites that show one league's icon, name, rating
 * and bonus.
 */
using UnityEngine;

public class LeagueWidgetInfo : MonoBehaviour {
	public GameObject 	leagueIconGO;
	public UILabel 	leagueName;
	public UILabel 	leagueElo;
	public UISprite leagueEloIcon;
	public UILabel 	leagueBonusValue;	
	public UISprite leagueCurrencyIcon;		
	
	public UISprite background;
}
