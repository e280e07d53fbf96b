/*
 * Fills one leaderboard row from a JSON node: name, score, ship icon and power, win rate, country
 * flag and profile picture. SetInfo does all the work in one pass. It compares the row's uid with
 * the local player's ids to choose the own-row colors and name. The position arrow and delta come
 * from the row's current index compared with its previous one.
 */
using UnityEngine;
using SimpleJSON;

public class RankingLineWidget : MonoBehaviour
{
	private int index;
	public long uid = -1;

	public UILabel indexLabel;
	public UISprite arrow;
	public UISprite connection;
	public UILabel nickName;
	public UILabel rank;

	public UITexture shipIcon;
	private Vector2 shipIconSize = Vector2.zero;
	
	public UITexture flagIcon;
	public UITexture facebookFace;
	private Vector2 profilePictureSize;
	private string fbId = string.Empty;

	public UILabel rating;

	public UILabel eloLabel;
	public UISprite eloIcon;
	public UISprite back;
	public GameObject fightBtn;
	public GameObject remindBtn;
	public UISprite underLine;

	public UILabel positionsDelta;

	public UILabel shipPower;

	static Color myNameColor = new Color(1f, 1f, 1f), othersNameColor = new Color(1f, 0.694117665f, 0f);
	static Color myBackColor = new Color(0.0745098069f, 0.172549024f, 0.180392161f), othersBackColor = new Color(0.2117647f, 0.192156866f, 0.196078435f);

	static Color arrowColorUp = new Color(0.431372553f, 0.682352960f, 0.654902041f), arrowColorDown = new Color(0.6784314f, 0.243137255f, 0.02745098f);

	/// <summary>
	/// Records the inspector sizes of the icons before any texture changes them. OptimizeImageScale
	/// later fits loaded textures into these sizes. The profile size is square and uses the width
	/// for both sides.
	/// </summary>
	void Awake()
	{
		shipIconSize.x = shipIcon.width;
		shipIconSize.y = shipIcon.height;

		profilePictureSize = new Vector2(facebookFace.width, facebookFace.width);
	}

	void Start()
	{
		if (fightBtn != null)
			fightBtn.SetActive (false);

		if (remindBtn != null)
			remindBtn.SetActive (false);
	}
	
	void OnDestroy()
	{
		indexLabel = null;
		arrow = null;
		connection = null;
		nickName = null;
		rank = null;
		shipIcon = null;
		flagIcon = null;
		facebookFace = null;
		rating = null;

		eloLabel = null;
		eloIcon = null;
		back = null;
		fightBtn = null;
		remindBtn = null;
		underLine = null;
		positionsDelta = null;
	}

	void Update()
	{
	}

	/// <summary>
	/// _prevIndex of -1 means there is no previous position. The arrow then shows up, and no delta
	/// is displayed.
	/// </summary>
	public void SetInfo(JSONNode _node, int _index, int _prevIndex=-1, bool showCountry=false,  bool showFacebook=false)
	{
		index = _index;

		uid = _node["uid"].AsLong;
		nickName.text = (string)_node["name"];
		rank.text = "#RANK!#";
		rank.gameObject.SetActive(false);

		eloLabel.text = (string)_node["score"];

		Transform arrowTransform = arrow.GetComponent<Transform>();
		// A lower index means a better position. A worse position reuses the up sprite rotated 180
		// degrees and uses the down color.
		if (_prevIndex == -1 || _index < _prevIndex)
		{
			arrow.spriteName = "icon_up";
			arrow.color = arrowColorUp;
			arrowTransform.eulerAngles = new Vector3(0f, 0f, 0f);
		}
		else if (_index > _prevIndex)
		{
			arrow.spriteName = "icon_up";
			arrow.color = arrowColorDown;
			arrowTransform.eulerAngles = new Vector3(0f, 0f, 180f);
		}
		else
		{
			arrow.spriteName = "icon_equal";
			arrow.color = arrowColorUp;
			arrowTransform.eulerAngles = new Vector3(0f, 0f, 0f);
		}
		
		arrow.MakePixelPerfect();

		positionsDelta.color = arrow.color;
		// The delta is previous minus current. For example, moving from 5 to 2 shows "3" in the
		// arrow's color. It is shown only when a previous index exists and the position changed.
		positionsDelta.text = (_prevIndex - _index).ToString ();
		positionsDelta.gameObject.SetActive (_prevIndex >= 0 && (_prevIndex - _index) != 0);

		//		Ship
		string typeNode = (string)_node ["mostUsedShip"];
		Object objTexIcon = InstanceManager.AssetLoader.Load(ShipData.GetIconForShipType(typeNode));
		if (objTexIcon != null)
		{
			shipIcon.enabled = true;
			shipIcon.mainTexture = (objTexIcon as Texture2D);
			shipIcon.MakePixelPerfect();

			MyUtils.OptimizeImageScale(shipIcon, shipIconSize);
		}
		else
		{
			Debug.Log(ShipData.GetIconForShipType(typeNode));
			
			shipIcon.enabled = false;
		}

		string power = (string)_node ["shipPower"];
		// When the server sends no power for the local player's row, the power of the player's
		// current ship is used instead.
		if (string.IsNullOrEmpty (power) && uid.ToString() == InstanceManager.RequestNetwork.uid)
		{
			power = InstanceManager.MyUserData.currentShip.GetShipPower().ToString();
		}

		shipPower.text = power;

		//		Rating
		float Total = (float)(_node["totalWin"].AsFloat)+(float)(_node["totalLoss"].AsFloat);
		// The win rate is wins over wins plus losses. For example, 3 wins and 1 loss give "75%". A
		// player with no games shows "0%".
		if (Total > 0)
		{
			rating.text = (_node["totalWin"].AsFloat * 100 / Total).ToString("0") + "%";
		}
		else
		{
			rating.text = "0%";
		}
		
		// Index 0 is displayed as "1.". The underline appears from the third row on.
		underLine.gameObject.SetActive(_index >= 2);
		indexLabel.text = (_index + 1).ToString() + ".";

		//		Color if we are the plyer
		if (InstanceManager.RequestNetwork.i_uid != uid)
		{
			back.color = othersBackColor;
			// Other players' rows fade by position: the top three get decreasing background alpha,
			// and the rest get none.
			switch (_index)
			{
				case 0:
					back.alpha = 0.4f;
					break;
				case 1:
					back.alpha = 0.3f;
					break;
				case 2:
					back.alpha = 0.15f;
					break;
				default:
					back.alpha = 0f;
					break;
			}
			
			nickName.color = othersNameColor;
		}
		else
		{
			back.color = myBackColor;
			nickName.color = myNameColor;
			nickName.text = InstanceManager.MyUserData.userName;
		}

		//		Flag
		if (flagIcon != null)
		{
			if (showCountry)
			{
				Texture2D texFlag = MyUtils.GetFlagTexture((string)_node ["countryCode"]);
				if (texFlag != null)
				{
					flagIcon.enabled = true;
					flagIcon.mainTexture = (texFlag);
					flagIcon.MakePixelPerfect();
				}
				else
				{
					flagIcon.enabled = false;
				}
			}
			else
			{
				flagIcon.enabled = false;
			}
		}
		
		//		Facebook
		if (facebookFace != null)
		{
			// Shows a placeholder icon first. Calling MyPictureCallback with null then starts the
			// picture request for this row's fbid.
			if (showFacebook == true)
			{
				Object objIcon = Resources.Load("Textures/fb/icon_fb");
				if (objIcon != null)
				{
					facebookFace.mainTexture = (objIcon as Texture2D);
					facebookFace.MakePixelPerfect();

					MyUtils.OptimizeImageScale(facebookFace, profilePictureSize);
				}

				facebookFace.enabled = true;

				fbId = (string)_node["fbid"];
				MyPictureCallback(null);
			}
			else
			{
				facebookFace.enabled = false;
			}
		}
	}

	//Load picture API
	private void MyPictureCallback(Texture texture)
	{
		// A null texture leads to a load request through the social platform manager with this
		// method as the callback. A received texture replaces the placeholder and is scaled to the
		// recorded size.
		if (texture == null)
		{
			if (!string.IsNullOrEmpty(fbId))
			{
				InstanceManager.SocialPlatfomsManager.LoadPictureAPI(fbId, MyPictureCallback);
			}
		}
		else
		{
			facebookFace.mainTexture = texture;
			facebookFace.MakePixelPerfect();
			
			MyUtils.OptimizeImageScale(facebookFace, profilePictureSize);
		}
	}

	public int GetRankIndex()
	{
		return index;
	}
}
