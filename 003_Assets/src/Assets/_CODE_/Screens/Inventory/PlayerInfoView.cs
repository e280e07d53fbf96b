/*
 * Shows a player's name, profile picture, ship summary, room buttons and PvP rank, and can reveal
 * them all at once or one after another. The setters fill labels and textures. LoadRooms rebuilds
 * the room buttons under the attack or defense grid and keeps them in `rooms`, so a later load or
 * the reveal coroutine can reach them. Which rank labels appear depends on flags set by
 * SetRankPosition, SetPromoted and SetDemoted, so call those before SetRankComponentsVisible.
 * StartRandom runs two coroutines that keep swapping the ship icon and the name until StopRandom
 * clears their shared flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInfoView : MonoBehaviour
{
    public UILabel nameLabel;
    public GameObject profileRoot;
    public UITexture facebookImage;
    
    public GameObject shipRoot;

    public UILabel ship;
    public UILabel level;
    public UITexture shipIcon;
    public TweenPosition shipIconTween;

    public UIGrid roomButtonsGridAttack;   // Could be the same than grid defense: it depends on the ships roomDist
    public UIGrid roomButtonsGridDefense;  
    public UISprite roomsBack;
    [HideInInspector]
    public List<GameObject> rooms;
    public GameObject roomButtonPrefab;
    public float roomsScale = 0.7f;

    public UILabel rankTitle;
    public UILabel rankChange;
    public UILabel rankValue;
    /// <summary>
    /// Written by SetRankPosition, SetPromoted and SetDemoted and read by SetRankComponentsVisible.
    /// Nothing in this class resets them, so once a change is flagged the change label keeps
    /// priority over the rank value.
    /// </summary>
    protected bool rankIsAvailable, rankHasChanged = false;

    /// <summary>
    /// Loop condition shared by both random coroutines; after StopRandom clears it, each loop exits
    /// once its current wait ends.
    /// </summary>
    bool randomValues = false;

    public UILabel shipPower;
    public UISprite iconShipPower;

    #region MONO_METHODS

    /// <summary>
    /// Sets the icon bob to run from its scene position to 40 units higher. With no rank flags set
    /// yet, the rank call below falls into the branch that hides all three rank labels.
    /// </summary>
    private void Awake()
    {
        if (shipIconTween != null && shipIcon != null)
        {
            Vector3 startPosition = shipIcon.transform.localPosition;
            // Example: an icon at (10, 20, 0) tweens between (10, 20, 0) and (10, 60, 0).
            shipIconTween.from = new Vector3(startPosition.x, startPosition.y, startPosition.z);
            shipIconTween.to = new Vector3(startPosition.x, startPosition.y + 40, startPosition.z);
        }
        SetRankComponentsVisible(false);
    }

    public virtual void OnDestroy()
    {
        // Drops the scene references when the view is destroyed; subclasses override this method.
        nameLabel = null;
        profileRoot = null;
        facebookImage = null;
        shipRoot = null;
        ship = null;
        level = null;
        shipIcon = null;
        shipIconTween = null;
        roomButtonsGridAttack = null;
        roomButtonsGridDefense = null;
        roomsBack = null;
        rooms = null;
        roomButtonPrefab = null;
        rankTitle = null;
        rankValue = null;
    }

    #endregion

    #region PLAYER_METHODS

    /// <summary>
    /// There are two separate picture paths. One uses the social platform manager and runs when
    /// social platforms are on and Facebook is in use. The other runs when the build's source
    /// platform is Facebook, and both can run in one call. In each path the Facebook id wins over
    /// the URL. If both are empty, the current picture stays.
    /// </summary>
    public void SetPlayerInfo(string playerName, string fbId, string pictureUrl = null)
    {
        nameLabel.text = playerName;

		if( InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager.isUsingFacebook() ){
			if (!string.IsNullOrEmpty(fbId)) {
				InstanceManager.SocialPlatfomsManager.LoadPictureAPI(fbId, MyPictureCallback);
			} else if (!string.IsNullOrEmpty(pictureUrl)) {
				InstanceManager.SocialPlatfomsManager.LoadPictureURL(pictureUrl, MyPictureCallback);
			}
		}

        if(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK) {
            // Compose profileUrl
            if(!string.IsNullOrEmpty(fbId)) {
                // Builds the picture URL from the id before loading; both this path and the URL
                // download report back through MyPictureCallback.
                LoginPlatformFacebook.LoadPictureAPI(FacebookManager.GetPictureURL(fbId), MyPictureCallback);
            } else if(!string.IsNullOrEmpty(pictureUrl)) {
                MyUtils.DownloadImage(pictureUrl, MyPictureCallback);
            }
        }
    }

    public void SetShipInfo(ShipData _ship)
    {
        // With a null ship or definition nothing changes, so the labels and icon keep whatever
        // they showed before.
        if (_ship != null && _ship.shipDefinition != null) {
            ship.Tid = _ship.shipDefinition.Get<string>("tidName");
            level.Tid = "TID_HANGAR_SHIP_LEVEL";
            // The ship level fills parameter 0 of the localized level text.
            level.SetUParamText(0, _ship.level.ToString(), true);
            String shipIconTexturePath = RulesManager.Instance.GetShipIconTexturePath(_ship.shipDefinition);
            MyUtils.LoadTexture(shipIconTexturePath, shipIcon);
            if (shipIcon != null) {
                shipIcon.gameObject.SetActive(true);
                shipIcon.MakePixelPerfect();
            }
            if(shipPower != null) {
                shipPower.text = _ship.GetShipPower().ToString();
            }
        }
    }

    #region ROOMS

    /// <summary>
    /// A null ship passes a null room list, which clears the existing buttons and adds none.
    /// </summary>
    public void LoadRooms(ShipData _ship, bool _diferenciateGrid = false)
    {
        LoadRooms(_ship == null ? null : _ship.rooms, _diferenciateGrid);
    }

    public void LoadRooms(List<RoomData> _rooms, bool _differenciateGrid) {
		// The rebuild runs only when the attack grid is assigned; without it the old buttons are
		// left as they are.
		if(roomButtonsGridAttack != null) {
            // Destroying the previous buttons first keeps repeated loads from piling up
            // duplicates.
            foreach(GameObject oldRoom in rooms) {
                NGUITools.Destroy(oldRoom);
            }
            rooms.Clear();

            if(_rooms != null) {
                foreach(RoomData room in _rooms) {
                    // Special and empty rooms never get a button.
                    if(!room.IsSpecial() && !room.IsEmpty()) {
                        GameObject objGrid = roomButtonsGridAttack.gameObject;
                        // Defense rooms go to the defense grid only when the caller asks for the
                        // split and that grid exists; every other room lands in the attack grid.
                        if(_differenciateGrid && (room.category == RoomData.ERoomCategory.DEFENSE && roomButtonsGridDefense != null)) {
                            objGrid = roomButtonsGridDefense.gameObject;
                        }
						AddRoom(room, RoomButton.EButtonViewMode.EDIT_NORMAL, objGrid);
                    }
                }
            }

			// Both grids are laid out again once every child has been added.
			roomButtonsGridAttack.Reposition();
            if(roomButtonsGridDefense != null) {
                roomButtonsGridDefense.Reposition();
            }
		}
    }

    /// <summary>
    /// Creates one button as a child of the given grid and records it in `rooms` so LoadRooms can
    /// remove it later. It applies roomsScale (0.7 gives a scale of 0.7 on every axis), sets the
    /// room data only when a room is given, and fixes flip, view mode and plunder-reward mode.
    /// Returns the button so overrides can adjust it further.
    /// </summary>
    protected virtual RoomButton AddRoom(RoomData _room, RoomButton.EButtonViewMode _mode, GameObject grid) {
        GameObject buttonObj = NGUITools.AddChild(grid, roomButtonPrefab);
        rooms.Add(buttonObj);
        buttonObj.transform.localScale = Vector3.one * roomsScale;
        RoomButton button = buttonObj.GetComponent<RoomButton>();
        if(_room != null) {
            button.SetRoomData(_room);
        }
        button.SetFlip(false);
        button.SetViewMode(_mode, true);
        button.SetMode(RoomButton.EButtonMode.PLUNDER_REWARD);
        return button;
    }

    #endregion

    #endregion

    #region RIVALS_METHODS

    public void SetRankPosition(long _rank)
    {
        // Only positive ranks count. A rank of 15 sets the label to "15", while 0 or below marks
        // the rank unavailable and leaves the old text. Visibility is not touched here.
        rankIsAvailable = _rank > 0;
        if (rankIsAvailable)
        {
            if (rankValue != null)
            {
                rankValue.SetText(_rank + string.Empty, true);
            }
        }
    }

    public void SetPromoted()
    {
        // The change flag is set only when the change label exists, so without that label the rank
        // value path stays in use.
        if (rankChange != null)
        {
            rankChange.Tid = "TID_PVP_LEAGUE_CHANGE_PROMOTED";
            rankHasChanged = true;
        }
    }

    public void SetDemoted()
    {
        if (rankChange != null)
        {
            rankChange.Tid = "TID_PVP_LEAGUE_CHANGE_DEMOTED";
            rankHasChanged = true;
        }
    }

    #endregion

    public virtual void SetPlayerComponentsVisible(bool value)
    {
        SetShipDataComponentsVisible(value);
        SetRankComponentsVisible(value);
    }

    public void HidePlayerComponents()
    {
        SetPlayerComponentsVisible(false);
    }

    public void ShowPlayerComponents()
    {
        SetPlayerComponentsVisible(true);
    }

    /// <summary>
    /// ship, level and shipIcon are used without null checks, so they must be assigned; the other
    /// parts are optional.
    /// </summary>
    public void SetShipDataComponentsVisible(bool value)
    {
		if(nameLabel != null) nameLabel.enabled = value;
		if(profileRoot != null) profileRoot.SetActive(value);
        ship.enabled = value;
        if (shipPower != null)
        {
            shipPower.gameObject.SetActive(value);
        }
        if (iconShipPower != null)
        {
            iconShipPower.enabled = value;
        }
        level.enabled = value;
        shipIcon.enabled = value;
		if(roomButtonsGridAttack != null) {
			roomButtonsGridAttack.gameObject.SetActive(value);
		}
        if(roomButtonsGridDefense != null) {
            roomButtonsGridDefense.gameObject.SetActive(value);
        }
		if(roomsBack != null) roomsBack.enabled = value;
    }

    public void SetRankComponentsVisible(bool value)
    {
        // Priority is changed, then available, then neither. A change shows only the change label;
        // an available rank shows only the title and value. With neither, all three stay hidden
        // whatever value is passed.
        if (rankHasChanged)
        {
            if (rankChange) rankChange.enabled = value;
            if (rankTitle != null) rankTitle.enabled = false;
            if (rankValue != null) rankValue.enabled = false;
        }
        else if (rankIsAvailable)
        {
            if (rankChange) rankChange.enabled = false;
            if (rankTitle != null)
            {
                rankTitle.enabled = value;
            }
            if (rankValue != null)
            {
                rankValue.enabled = value;
            }
        }else
        {
            if (rankChange) rankChange.enabled = false;
            if (rankTitle != null) rankTitle.enabled = false;
            if (rankValue != null) rankValue.enabled = false;
        }
    }

	#region FACEBOOK_PICTURE

	/// <summary>
	/// Every picture load in SetPlayerInfo ends here and puts the texture on facebookImage.
	/// </summary>
	private void MyPictureCallback(Texture texture)
	{
		facebookImage.mainTexture = texture;
	}

	#endregion

    public virtual void StartShowing(bool completeIntro) {
        // Runs as a coroutine on this component, so it stops if the object is deactivated or
        // destroyed.
        StartCoroutine(ShowingShipDataRoutine(completeIntro));
    }

    /// <summary>
    /// A complete intro reveals the profile, name, icon and ship stats with a 0.1 s step between
    /// each, about 0.4 s in all; otherwise they appear together after one 0.1 s wait. The grids are
    /// shown next. When roomsBack is set, the room buttons are hidden and then revealed one per 0.1
    /// s, so five rooms take 0.5 s. Without roomsBack the buttons keep their current active state.
    /// </summary>
    public virtual IEnumerator ShowingShipDataRoutine(bool completeIntro) {
        if(completeIntro) {
            // TIMES
            float deltaTime = 0.1f;

            // Show ship data
            profileRoot.SetActive(true);
            yield return new WaitForSeconds(deltaTime);
            nameLabel.enabled = true;
            yield return new WaitForSeconds(deltaTime);
            shipIcon.enabled = true;
            yield return new WaitForSeconds(deltaTime);
            ship.enabled = true;
            if(shipPower != null) {
                shipPower.gameObject.SetActive(true);
            }
            if(iconShipPower != null) {
                iconShipPower.enabled = true;
            }
            level.enabled = true;
            yield return new WaitForSeconds(deltaTime);
        } else {
            profileRoot.SetActive(true);
            nameLabel.enabled = true;
            shipIcon.enabled = true;
            ship.enabled = true;
            if(shipPower != null) {
                shipPower.gameObject.SetActive(true);
            }
            if(iconShipPower != null) {
                iconShipPower.enabled = true;
            }
            level.enabled = true;
            yield return new WaitForSeconds(0.1f);
        }

        // Show rooms
        if(roomButtonsGridAttack != null) {
            roomButtonsGridAttack.gameObject.SetActive(true);
            roomButtonsGridAttack.enabled = true;
            // Grids only lay out active children, so Reposition runs after activation.
            roomButtonsGridAttack.Reposition();
        }

        if(roomButtonsGridDefense != null) {
            roomButtonsGridDefense.gameObject.SetActive(true);
            roomButtonsGridDefense.enabled = true;
            roomButtonsGridDefense.Reposition();
        }

        if(roomsBack != null) {
            roomsBack.enabled = true;
            TweenAlpha ta = TweenAlpha.Begin(roomsBack.gameObject, 0.1f, 0.5f);
            // Begin fades toward 0.5 over 0.1 s; forcing `from` to 0 makes the fade start fully
            // transparent.
            ta.from = 0f;
            foreach(GameObject modGO in rooms) {
                modGO.SetActive(false);
            }
            yield return new WaitForSeconds(0.1f);
            foreach(GameObject modGO in rooms) {
                modGO.SetActive(true);
                yield return new WaitForSeconds(0.1f);
            }
        }

        // FINISH
        yield return null;
    }

    #region HANGAR SCREEN MIRAGE EFFECT

    /// <summary>
    /// Each call starts two more coroutines, and they all stop on the same flag.
    /// </summary>
    public void StartRandom() {
        randomValues = true;

        StartCoroutine(RandomShipUpdate());
        StartCoroutine(RandomNameUpdate());
    }

    public void StopRandom() {
        randomValues = false;
    }

    private IEnumerator RandomShipUpdate() {
        string innerPath = "Textures/ShipIcons/";

        string[] iconNames = null;
        // Use txt instead of loading folder cause is a lot faster
        TextAsset iconList = Resources.Load(innerPath + "icon_list") as TextAsset;
        if(iconList != null) {
            // The list has one icon name per line; Trim removes the '\r' that a CRLF file leaves
            // behind after splitting on '\n'.
            iconNames = iconList.text.Split('\n');
        }

        // Trim all names
        if(iconNames != null) {
            for(int i = 0; i < iconNames.Length - 1; i++) {
                iconNames[i] = iconNames[i].Trim();
            }
        }

        Texture2D tex = null;
        string textureStr = string.Empty;
        // If the list resource is missing, the loop never runs and the coroutine ends at once.
        while(randomValues && iconNames != null && iconNames.Length > 0) {
            // The int overload of Range excludes its upper bound, so ten names give indexes 0 to
            // 9.
            int randomIndex = UnityEngine.Random.Range(0, iconNames.Length);
            textureStr = iconNames[randomIndex];

            if(InstanceManager.Config.IsUnityProEnabled()) {
                // Async in Pro
                ResourceRequest request = Resources.LoadAsync(innerPath + textureStr);
                // The async path waits frames until the load finishes, while the other path loads
                // in the same frame.
                yield return request;

                tex = request.asset as Texture2D;
            } else {
                // Sync in Free
                tex = Resources.Load(innerPath + textureStr) as Texture2D;
            }


            // A name that doesn't load as a Texture2D leaves the previous icon in place.
            if(tex != null) {
                shipIcon.mainTexture = tex;
                shipIcon.MakePixelPerfect();
                shipIcon.enabled = true;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator RandomNameUpdate() {
        string[] names = null;
        TextAsset randomNames = Resources.Load("txt/random_names") as TextAsset;
        if(randomNames != null) {
            names = randomNames.text.Split('\n');
        }

        randomNames = null;
        // Names change every 0.05 s, twice as fast as the icons, and are not trimmed.
        while(randomValues && names != null && names.Length > 0) {
            // Re-enabling on each tick keeps the name showing even if something hid it in the
            // meantime.
            profileRoot.SetActive(true);
			nameLabel.text = names[UnityEngine.Random.Range(0, names.Length)];
			nameLabel.enabled = true;
            yield return new WaitForSeconds(0.05f);
        }
    }

    #endregion
}
