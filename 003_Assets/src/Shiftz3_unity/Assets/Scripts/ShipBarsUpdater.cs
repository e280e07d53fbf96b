/*
 * Drives a ship's battle HUD: name and level labels, health, energy and shield bars, flare and
 * drone counters, an enemy's first room button, and a lightning effect over stunned shield.
 * SetShip binds a ShipModel and does the one-off setup, telling own ship from enemy by comparing
 * its owner with the local user id. Update then polls the model every frame, easing the health and
 * shield fills toward their real ratios and flashing them red while they move. The pulse methods
 * start and stop a ping-pong scale on a bar's parent, and OnDestroy drops the held references.
 */
using UnityEngine;

public class ShipBarsUpdater : MonoBehaviour {
  /// <summary>
  /// Health bar colors: the bar blends from c2 when empty to c1 when full.
  /// </summary>
  public static Color c1 = new Color(79 / 255f, 249 / 255f, 183 / 255f);
  public static Color c2 = new Color(1f, 0, 0);
  public static Color shieldColor = new Color(71 / 255f, 204 / 255f, 231 / 255f);

  public ShipModel ship;
  public UILabel shipNameLabel;
  public UILabel shipTierLabel;
  public UISprite healthBar;
  public UISprite energyBar;
  public UILabel energyNumber;
  public UILabel energyMaxNumber;
  public UILabel energyCurrentNumber;
  public UISprite energyIcon;
  public GameObject shieldSection;
  public UISprite shieldBar;
  public UISprite shieldBarStuned;
  public UILabel flareInfo;
  public UISprite barBackground;
  public GameObject specialRoomButtonPrefab;
  public GameObject specialRoomButtonAnchor;
  public GameObject controlRoot;

  private int originalWidth = 0;
  private float originalFillAmount = 0;
  private Vector3 originalLocalPos;
  public Transform energyTutorialFocusAnchor;
  /// <summary>
  /// Static, so one setting shows or hides the energy numbers on every instance at once.
  /// </summary>
  public static bool showEnergyNumberOnBattle = true;

  private bool isEnemy;

  public UILabel dronesNumber;
  private int totalDrones;

  public LightningController lightningController;

  /// <summary>
  /// Starts true so the EnableLightnings(false) call in SetShip actually deactivates the controller
  /// object.
  /// </summary>
  private bool lightningsEnabled = true;
  private int shieldStunned;
  private int prevStunned;
  private int currentShield;
  private TweenScale pulseEnergyTween;
  private TweenScale pulseShieldTween;

  void OnDestroy() {
    ship = null;
    shipNameLabel = null;
    shipTierLabel = null;
    healthBar = null;
    energyBar = null;
    energyNumber = null;
    energyMaxNumber = null;
    energyCurrentNumber = null;
    energyIcon = null;
    shieldSection = null;
    shieldBar = null;
    flareInfo = null;
    barBackground = null;
    specialRoomButtonPrefab = null;
    specialRoomButtonAnchor = null;
    controlRoot = null;
    energyTutorialFocusAnchor = null;
    shieldBarStuned = null;
  }


  public void SetShip(ShipModel s) {
    ship = s;
    OnLocalize();
    if (shieldSection != null)
      shieldSection.SetActive(true);
    CenterBottomBar();

    // An owner that differs from the local request uid marks the ship as an enemy, which decides
    // the special room button, the tier color, the energy icon and the lightning direction.
    isEnemy = s.owner != InstanceManager.RequestNetwork.i_uid;

    if (specialRoomButtonAnchor != null && specialRoomButtonPrefab != null && isEnemy)
      ShowSpecial();

    if (isEnemy) {
      ShipData my = InstanceManager.MyUserData.currentShip;
      // The enemy's level label is colored by comparing its level with the player's current ship.
      Color c = MyUtils.GetDifficultyColor(my.level, s.shipData.level);
      if (shipTierLabel != null)
        shipTierLabel.color = c;
      else
        shipNameLabel.color = c;
    } else if (dronesNumber != null) {
      totalDrones = s.shipData.maxDrones;
      // The player's own ship starts its drone label at zero of its maximum, e.g. "0/3".
      printDronesCount(0);
    }

    if (flareInfo != null) {
      flareInfo.gameObject.SetActive(ship.GetMaxFlares() > 0);
    }

    if (dronesNumber != null) {
      dronesNumber.gameObject.SetActive(ship.HasDroneRoomsInstalled());
    }

    currentShield = ship.GetMaxShield();
    EnableLightnings(false);

    if (shieldBarStuned != null) {
      shieldBarStuned.fillAmount = 0;
    }
  }

  void OnLocalize() {
    if (ship != null && shipNameLabel != null) {
      shipNameLabel.Tid = ship.shipData.shipDefinition.Get("tidName");
      string l = Localization.ReplaceParameters("TID_HANGAR_SHIP_LEVEL", "" + ship.shipData.level);
      // Without a separate tier label, the level text is appended to the name, as "<name> - <level
      // text>".
      if (shipTierLabel != null)
        shipTierLabel.text = l;
      else
        shipNameLabel.text += ( " - " + l);
    }
  }

  private void printDronesCount(int dronesCount) {
    if (dronesNumber != null) {
      dronesNumber.text = dronesCount + "/" + totalDrones;
    }
  }

  public void Clear() {
    if (healthBar != null) {
      NGUITools.DestroyAllChildren(healthBar.transform);
    }
    if (energyBar != null) {
      NGUITools.DestroyAllChildren(energyBar.transform);
    }
    if (shieldBar != null) {
      NGUITools.DestroyAllChildren(shieldBar.transform);
    }
  }

  /// <summary>
  /// Captures the background's width, fill and position the first time it runs and restores them on
  /// every later SetShip call, so a reused HUD starts from the same layout; an originalWidth of 0
  /// means nothing has been captured yet.
  /// </summary>
  private void CenterBottomBar() {
    if (barBackground != null) {
      Transform bgTransform = controlRoot.transform;

      if (originalWidth == 0) {
        originalWidth = barBackground.width;
        originalFillAmount = barBackground.fillAmount;
        originalLocalPos = bgTransform.localPosition;
      }

      barBackground.width = originalWidth;
      barBackground.fillAmount = originalFillAmount;
      bgTransform.localPosition = originalLocalPos;
      
      Vector3 v = bgTransform.localPosition;
      bgTransform.localPosition = v;
    }
  }

  /// <summary>
  /// Shows the enemy's first room (rooms[0]) on a RoomButton under the anchor. An existing button,
  /// inactive ones included, is reused before the prefab is instanced. A new button gets its
  /// trigger and collider disabled, so it only displays. An EMPTY first room hides any existing
  /// button.
  /// </summary>
  private void ShowSpecial() {
    RoomButton[] rb = specialRoomButtonAnchor.GetComponentsInChildren<RoomButton>(true);
    RoomButton r = null;
    if (rb.Length > 0)
      r = rb[0];
    if (ship.rooms[0].roomData.type != RoomData.ERoomType.EMPTY)
    {
      if (r == null)
      {
        GameObject go = NGUITools.AddChild(specialRoomButtonAnchor, specialRoomButtonPrefab);
        UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
        trigger.enabled = false;
        trigger.GetComponent<Collider>().enabled = false;
        r = go.GetComponent<RoomButton>();
      }
      if (r != null) {
        r.gameObject.SetActive(true);
        r.SetInfo(ship, ship.rooms[0]);
        r.SetMode(RoomButton.EButtonMode.BATTLE_ENEMY);
      }
    }else if (r != null)
      r.gameObject.SetActive(false);
  }

  /// <summary>
  /// Places ratio minus one copies of verticalBar as evenly spaced ticks across bar; max / division
  /// is integer division, so max 250 and division 100 give ratio 2 and one tick at half the bar
  /// width.
  /// </summary>
  private void SetDivisions(UISprite bar, GameObject verticalBar, int max, int division) {
    float ratio = max / division;
    float newSpacing = bar.localSize.x / ratio;
    foreach (Transform child in bar.transform) {
      // Old ticks are destroyed first so repeated calls don't stack them; Object.Destroy takes
      // effect at the end of the frame.
      Object.Destroy(child.gameObject);
    }
    Vector3 s = verticalBar.transform.localScale;
    UISprite sp = verticalBar.GetComponent<UISprite>();
    // Ticks are narrowed when the spacing is less than 1.5 tick widths, so neighbours stay apart.
    if (sp != null && newSpacing < sp.width * 1.5f * s.x)
      s.x = newSpacing / (sp.width * 1.5f);
    if(verticalBar!=null){
      // The template is active only while it is copied, so the clones start active while the
      // template itself stays hidden.
      verticalBar.SetActive(true);
      for (int i = 1; i < ratio; i++) {
        GameObject g = NGUITools.AddChild(bar.gameObject, verticalBar);
        g.transform.localPosition = new Vector3(i * newSpacing, 0, 0);
        g.transform.localScale = s;
      }
      verticalBar.SetActive(false);
    }
  }

  void Update() {
    if (ship != null) {
      float p = (float)ship.currentHP / (float)ship.maxHP;
      // Closes a quarter of the gap per frame: from 1.0 toward 0.6 it reads 0.9, then 0.825. The
      // absolute gap is used, so the bar is red while rising or falling by more than 0.005.
      healthBar.fillAmount += (p - healthBar.fillAmount) / 4f;
      if (Mathf.Abs(healthBar.fillAmount - p) > 0.005)
        healthBar.color = Color.red;
      else
        healthBar.color = Color.Lerp(c2, c1, healthBar.fillAmount);

      if (energyBar != null)
        energyBar.fillAmount = (float)ship.currentEnergy / (float)ship.maxEnergy;
      // Current energy is truncated and the maximum rounded, so 7.9 of 12.6 reads "7/13"; the "#."
      // format renders a zero maximum as an empty string.
      string co = ((int)ship.currentEnergy).ToString();
      string cm = ship.maxEnergy.ToString("#.");
      if (energyNumber != null) {
        energyNumber.text = co + "/" + cm;
        energyNumber.enabled = showEnergyNumberOnBattle;
      }
      if (energyCurrentNumber != null) {
        energyCurrentNumber.text = co;
        energyCurrentNumber.enabled = showEnergyNumberOnBattle;
      }
      if (energyMaxNumber != null) {
        energyMaxNumber.text = cm;
        energyMaxNumber.enabled = showEnergyNumberOnBattle;
      }
      // Only an enemy's energy icon follows the show-numbers setting.
      if (isEnemy && energyIcon != null) {
        energyIcon.enabled = showEnergyNumberOnBattle;
      }

      if (flareInfo != null) {
        flareInfo.text = ship.CurrentFlares + "/" + ship.GetMaxFlares(true);
      }

      if (ship.drones != null) {
        printDronesCount(ship.drones.Count);
      }
      UpdateShield();
    }
  }

  /// <summary>
  /// Eases by a fifth of the gap per frame, but snaps to the true ratio whenever shieldStunned
  /// differs from prevStunned. The bar is red only while its fill is above the target, and a ship
  /// with no maximum shield shows an empty bar.
  /// </summary>
  private void UpdateShield() {
    currentShield = ship.currentShield;
    shieldStunned = ship.CurrentShieldStunned;

    float percentage = 0f;
    int maxShield = ship.GetMaxShield();
    if (maxShield > 0) {
      percentage = (float)currentShield / maxShield;
      shieldBar.fillAmount += (percentage - shieldBar.fillAmount) / 5f;
      if (prevStunned != shieldStunned) {
        shieldBar.fillAmount = percentage;
      }

      if (shieldBar.fillAmount - percentage > 0.005) {
        shieldBar.color = Color.red;
      } else {
        shieldBar.color = shieldColor;
      }
    } else {
      shieldBar.fillAmount = 0f;
    }

    // Stunned visuals run only when a stunned bar is assigned and the config enables them;
    // otherwise the lightnings keep their last state.
    if (shieldBarStuned != null && InstanceManager.Config != null && InstanceManager.Config.UseStunnedShieldEffectsInHud()) {
      if (shieldStunned > 0) {
        // The stunned bar covers current plus stunned shield: 40 current and 20 stunned of a 100
        // maximum fill 0.6, extending beyond the normal fill.
        shieldBarStuned.fillAmount = ((float)currentShield + shieldStunned) / maxShield;
        CalculateLightningsWidth();
        EnableLightnings(true);
      } else {
        EnableLightnings(false);
        shieldBarStuned.fillAmount = 0f;
      }
    }
  }

  private void EnableLightnings(bool value) {
    if (value != lightningsEnabled) {
      if (lightningController != null) {
        lightningController.gameObject.SetActive(value);
      }
      lightningsEnabled = value;
    }
  }

  /// <summary>
  /// Puts limit2 at the edge of the shield fill and limit1 at the edge of the stunned fill, as bar
  /// x plus filled width times |scale.x|. Enemy bars use the unfilled width instead: width 200,
  /// fill 0.4 and scale 1 put the edge at x+80 for the player's own ship and x+120 for an enemy.
  /// </summary>
  private void CalculateLightningsWidth() {
    Transform limit1 = lightningController.limits[0];
    Transform limit2 = lightningController.limits[1];

    Vector3 limit1Pos = limit1.localPosition;

    Transform shieldT = shieldBar.transform;
    Transform shieldStunnedT = shieldBarStuned.transform;

    Vector3 shieldPos = shieldT.localPosition;
    Vector3 shieldStunnedPos = shieldStunnedT.localPosition;

    if (isEnemy) {
      limit1Pos.x = shieldPos.x + (shieldBar.width - shieldBar.width * shieldBar.fillAmount) * Mathf.Abs(shieldT.localScale.x);
      limit2.localPosition = limit1Pos;
      limit1Pos = limit1.localPosition;
      limit1Pos.x = shieldStunnedPos.x + (shieldBarStuned.width - shieldBarStuned.width * shieldBarStuned.fillAmount) * Mathf.Abs(shieldStunnedT.localScale.x);
      limit1.localPosition = limit1Pos;
    } else {
      limit1Pos.x = shieldPos.x + shieldBar.width * shieldBar.fillAmount * Mathf.Abs(shieldT.localScale.x);
      limit2.localPosition = limit1Pos;
      limit1Pos = limit1.localPosition;
      limit1Pos.x = shieldStunnedPos.x + shieldBarStuned.width * shieldBarStuned.fillAmount * Mathf.Abs(shieldStunnedT.localScale.x);
      limit1.localPosition = limit1Pos;
    }
  }

  public void StartEnergyPulse()
  {
    if (energyBar != null)
    {
      // Ping-pongs the bar's parent between its current scale and 1.2 every 0.75 s;
      // StopEnergyPulse samples time 0 to restore the starting scale before disabling the tween.
      pulseEnergyTween = TweenScale.Begin(energyBar.transform.parent.gameObject, 0.75f, Vector3.one * 1.2f);
      pulseEnergyTween.style = UITweener.Style.PingPong;
    }
  }

  public void StopEnergyPulse(){
    if (pulseEnergyTween != null){
      pulseEnergyTween.Sample(0, true);
      pulseEnergyTween.enabled = false;
    }
  }

  public void StartShieldPulse()
  {
    if (shieldBar != null)
    {
      // Same as the energy pulse, but up to 1.1 every second; StopShieldPulse restores the
      // starting scale the same way.
      pulseShieldTween = TweenScale.Begin(shieldBar.transform.parent.gameObject, 1, Vector3.one * 1.1f);
      pulseShieldTween.style = UITweener.Style.PingPong;
    }
  }

  public void StopShieldPulse(){
    if (pulseShieldTween != null){
      pulseShieldTween.Sample(0, true);
      pulseShieldTween.enabled = false;
    }
  }
}
