/*
 * Builds social feed posts from "newsfeed" definitions and passes them to the social platforms
 * manager's PostToFeed. NewsFeed only holds data, and all its fields start as empty strings. Each
 * share method fills in the link from NewsfeedUrl, a localized title and description, and a
 * picture URL built by TransformSkuToFileName. NewsfeedUrl is looked up once from the rules on
 * first read and then cached. Exceptions thrown while building or posting are caught and logged,
 * so a failed share never reaches the caller.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewsFeed
{
	public NewsFeed(){}
	
	public string toId = string.Empty;
	public string link = string.Empty;
	public string linkName = string.Empty;
	public string linkCaption = string.Empty;
	public string linkDescription = string.Empty;
	public string picture = string.Empty;
	public string mediaSource = string.Empty;
	public string actionName = string.Empty;
	public string actionLink = string.Empty;
}

public class NewsFeedManager
{
	public string newsfeedUrl;
	public string NewsfeedUrl {
		get {
			// Only null triggers the lookup and its fallback, so a value assigned through the
			// setter, even an empty one, is returned as is.
			if (newsfeedUrl == null) {
				newsfeedUrl = RulesManager.Instance.SocialPlatform_GetNewsfeedUrl ();
				if(string.IsNullOrEmpty(newsfeedUrl))
					newsfeedUrl = "http://www.facebook.com/examplegamepage";
			}

			return newsfeedUrl;
		}
		set {
			newsfeedUrl = value;
		}
	}
	
	
	//Dbg
	private int debug_newsFeedSkusIndex = 0;
	private string[] debug_newsFeedSkus = {
		"nf_victory",
		"nf_plunder_room"
	};
	
	//---------------------------------------------------------------------------------
	// Public methods
	//---------------------------------------------------------------------------------

	public void ShareNewsFeed(string newsFeedSku)
	{
		try {
			Dictionary<string, DefinitionNode> newsfeedDefs = DefinitionsManager.Instance.GetDefinitions ("newsfeed");

			// An unknown sku makes the dictionary indexer throw, which ends in the catch below
			// rather than failing the null check.
			DefinitionNode newsfeedDef = newsfeedDefs[newsFeedSku];
			if (newsfeedDef != null) {
				NewsFeed newsFeed = new NewsFeed ();
				newsFeed.toId = string.Empty;
				newsFeed.link = NewsfeedUrl;
				newsFeed.linkName = Localization.Get (newsfeedDef.Get ("tidTittle"));
				newsFeed.linkDescription = Localization.Get (newsfeedDef.Get ("tidDesc"));
				newsFeed.linkCaption = string.Empty;
				newsFeed.picture = ResourceLoader.ObtainAssetURL(TransformSkuToFileName( newsfeedDef.Get("sku")));

				InstanceManager.SocialPlatfomsManager.PostToFeed (newsFeed);

			}
		} catch {
			Debug.LogError("Error proccessing share newsfeed: "+newsFeedSku);
		}
	}
	//Args para definir la imagen.
	public void ShareBattleNewsFeed(DefinitionNode _shipDef, string _enemy)
	{
		try {
			DefinitionNode newsfeedDef = DefinitionsManager.Instance.GetDefinitionFromCategory( "newsfeed", "nf_victory");
			if (newsfeedDef != null) {
				NewsFeed newsFeed = new NewsFeed ();
				newsFeed.toId = string.Empty;
				newsFeed.link = NewsfeedUrl;
				// The same temporary string builds the title and then, after Clear, the
				// description, so the title text must be read before it is reused.
				SSString str = SSString.GetSSStringTemp(0); // Was faster to create SSString than edit a bunch of things
				str.Tid = newsfeedDef.Get ("tidTittle");
				str.SetTagParamText("%enemyLvl%",_enemy);
				newsFeed.linkName = str.Text;
				
				string shipName = Localization.Get (_shipDef.Get ("tidName"));
				str.Clear();
				str.Tid = newsfeedDef.Get ("tidDesc");
				str.SetTagParamText("%shipName%",shipName);
				newsFeed.linkDescription = str.Text;
				
				newsFeed.linkCaption = string.Empty;
				
				
				// Image will depend on the ship
				string shipSku = _shipDef.Get("shipName");
				string lastSku = newsfeedDef.Get("sku");
				// With sku "nf_victory" and ship value "frigate" the file is
				// "newsfeed/nf_victory_frigate.jpg". An empty ship value gives
				// "newsfeed/nf_victory.jpg".
				if(!string.IsNullOrEmpty(shipSku)) {
					lastSku+="_"+shipSku;
				}
				newsFeed.picture = ResourceLoader.ObtainAssetURL(TransformSkuToFileName( lastSku));
				
				InstanceManager.SocialPlatfomsManager.PostToFeed (newsFeed);
				
			}
		} catch {
			Debug.LogError("Error proccessing share newsfeed: nf_victory");
		}
	}
	private string TransformSkuToFileName(string sku ) {
		return "newsfeed/"+ sku + ".jpg";
	}	 
	
	// DBG methods
	public void CheatEvent( string eventName )
	{
		switch( eventName ){
		case "nf.share":
			// The modulo cycles through the debug skus, so calls 0, 1 and 2 share nf_victory,
			// nf_plunder_room and nf_victory again.
			ShareNewsFeed( debug_newsFeedSkus[ debug_newsFeedSkusIndex % debug_newsFeedSkus.Length ] );
			debug_newsFeedSkusIndex++;
			break;
		}
	}

}
