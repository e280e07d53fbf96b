/*
 * Builds one widget per league definition under a parent object and lays them out with a
 * DistributeArea when one is present. Start triggers the build. Definitions are walked from last
 * to first, and each widget gets a rank index that controls how tall its background grows. Each
 * widget shows a localized name, a league color, a bonus reward centred with its coin icon, a
 * league icon placed near the top of the background, and the score needed to promote.
 */
using UnityEngine;

public class PopupInfoLeagues : Popup 
{
    public GameObject leagueWidgetPrefab;
    public GameObject leaguesWidgetParent;
    /// <summary>
    /// One entry per league slot, looked up by the same index as the definitions array.
    /// </summary>
    private string[] eloValue = {"10000", "5000", "2500", "1000", "0"};

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void Start()
    {
        base.Start();
        CreateWidgets();
    }

    private void CreateWidgets()
    {
        var leaguesDefinitions = DefinitionsManager.Instance.GetDefinitions("leagues");
        int leaguesDefinitionsSize = leaguesDefinitions.Count;

        DefinitionNode[] array = new DefinitionNode[leaguesDefinitionsSize];
        leaguesDefinitions.Values.CopyTo(array, 0);

        // Walks backwards, so the last definition gets index 1 and the first gets the largest
        // index. With 5 leagues, i=4 gives index 1 and i=0 gives index 5.
        for (int i = leaguesDefinitionsSize - 1; i >= 0; i--)
        {
            CreateSimpleWidget(array[i], (leaguesDefinitionsSize - i), this.eloValue[i]);
        }

        // Runs after every child exists so that the distribution sees the full set of widgets.
        DistributeArea da = this.leaguesWidgetParent.GetComponent<DistributeArea>();
        if (da != null)
            da.Distribute();
    }

    private void CreateSimpleWidget(DefinitionNode def, int index, string eloNumber)
    {
        GameObject widget = NGUITools.AddChild(this.leaguesWidgetParent, this.leagueWidgetPrefab);

        if(widget)
        {
            LeagueWidgetInfo widgetInfo = widget.GetComponent<LeagueWidgetInfo>();
            
            if (widgetInfo!=null)
            {
                //name and color
                widgetInfo.leagueName.text = Localization.Get("TID_GENERAL_LEAGUE_SPECIFIC", new string[] { Localization.Get(def.Get("tidName")) });
                widgetInfo.leagueName.color = PopupLeagues.GetLeagueLabelColor(def.Get("sku"));
                //Coin icon + Value
                InstanceManager.ResourcesCatalog.SetReward( widgetInfo.leagueCurrencyIcon, widgetInfo.leagueBonusValue, def.Get("leagueBonus") );

                // Fits the bonus label to its rendered text plus 2 pixels, so the centring below
                // uses the real text width.
                widgetInfo.leagueBonusValue.width = Mathf.CeilToInt(widgetInfo.leagueBonusValue.printedSize.x) + 2;
                
                Vector3 pos;

                int iconsWidth = widgetInfo.leagueCurrencyIcon.width + widgetInfo.leagueBonusValue.width;
				pos = widgetInfo.leagueCurrencyIcon.transform.localPosition;
                // Centres the icon and label pair around x=0. With an icon 40 wide and a label 60
                // wide, iconsWidth is 100 and the icon centre is (-100+40)/2 = -30, so the icon
                // spans -50..-10 and the label fills -10..50.
                pos.x = (-iconsWidth + widgetInfo.leagueCurrencyIcon.width) / 2f;
				widgetInfo.leagueCurrencyIcon.transform.localPosition = pos;

                //Background
                widgetInfo.background.height += (30 * index);
                
                //League Icon
                string iconName = def.Get("iconName");
                if (!string.IsNullOrEmpty(iconName))
                {
                    NGUITools.AddChild(widgetInfo.leagueIconGO, PopupLeagues.mapSpriteNameToPrefab[iconName]);
                }
                pos = widgetInfo.leagueIconGO.transform.localPosition;
                // Puts the league icon 30 units below the top of the grown background, so it
                // follows the height added from the index.
                pos.y = widgetInfo.background.transform.localPosition.y + widgetInfo.background.height - 30;
                widgetInfo.leagueIconGO.transform.localPosition = pos;
                widgetInfo.leagueIconGO.transform.localScale = new Vector2(0.7f, 0.7f);

                //Elo number
                long scoreNeeded = InstanceManager.LeaguesManager.GetAmountOfScoreNeededToPromote(def.Get("sku"));
                // A score of zero or less hides both the number and its icon.
                if (scoreNeeded > 0)
                {
                    widgetInfo.leagueElo.text = "" + scoreNeeded;
                }
                else
                {
                    widgetInfo.leagueElo.text = "";
                    widgetInfo.leagueEloIcon.enabled = false;
                }
            }
        }
    }

    public void OnCloseClicked()
    {
        this.Close();
    }
}
