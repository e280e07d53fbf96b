/*
 * Shows the selected ship's level, name, health, energy, room slots and drone slots in the hangar,
 * and switches to a comparison view when an upgrade is previewed. Awake subscribes to four
 * EventManager events and OnDestroy removes them, and OnCustomEvent routes each one to
 * SetShipInfo, SetCompareShips or UpdateHealthBar. currentShip and maxShipLevel are shared state
 * that the slot methods read, and maxShipLevel is set only in SetShipInfo, so comparison mode
 * reuses the last value it found. Update redraws health every frame while the ship is repairing,
 * and once after any other state change.
 */
using UnityEngine;
using System.Collections.Generic;


public class ShipInfoPanel : MonoBehaviour, EventListener {

	ShipData currentShip = null;
	/// <summary>
	/// Definition of the highest level for the current ship's type. Its maxDefenseRooms,
	/// maxAttackRooms and maxDrones decide how many slot marks are enabled at all.
	/// </summary>
	DefinitionNode maxShipLevel = null;

    public GameObject infoPanelAnchor;
    public GameObject infoPanelPrefab;

    /// <summary>
    /// Built from infoPanelPrefab under infoPanelAnchor on the first SetShipInfo, then reused.
    /// </summary>
    [HideInInspector]
    public HangarShipInfo shipInfo;

	public UILabel shipLevel;
	public UILabel shipName;

	public UILabel healthLabel;
	public UISprite healthBar;
	public UISprite healthPlusBar;
	public UILabel healthPlusLabel;
    public GameObject healthFrame;

	public UILabel energyLabel;
	public UISprite energyBar;
	public UISprite energyPlusBar;
	public UILabel energyPlusLabel;

	/// <summary>
	/// Each marks list is read with the same index as its matching Fill list, so every Fill list
	/// must be at least as long as its marks list.
	/// </summary>
	public List<UISprite> defenseMarks;
	public List<UISprite> attackMarks;
	public List<UISprite> droneMarks;

	public List<UISprite> defenseMarksFill;
	public List<UISprite> attackMarksFill;
	public List<UISprite> droneMarksFill;

	/// <summary>
	/// Outline color of an owned or available slot. ELECTRIC_BLUE_FILLED colors the fill of slots
	/// the current ship already has.
	/// </summary>
	public static Color ELECTRIC_BLUE = MyUtils.RGBAColor(39, 73, 69, 255);
	public static Color ELECTRIC_BLUE_FILLED = MyUtils.RGBAColor(41, 158, 157, 255);

	public GameObject healthRoot;
	public GameObject energyRoot;
	public GameObject roomsRoot;

	public ShipOptionButtons shipOptions;

	public UITexture shipIcon;
	/// <summary>
	/// Widget size captured in Awake, before loading a texture and MakePixelPerfect resize the
	/// icon. The Vector2 assigned to it gets z = 0.
	/// </summary>
	private Vector3 shipIconOriginalTextureSize;

    /// <summary>
    /// State seen by the last UpdateHealthBar. Update compares against it to redraw exactly once
    /// after a state change.
    /// </summary>
    private ShipData.EState lastState;

    public GameObject lockSymbol;

    /// <summary>
    /// Pixel width of the '8' glyph at the health label's size and style. It stays 0 until
    /// measured.
    /// </summary>
    private int characterSize;

	// Use this for initialization
	void Awake () {
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarShowUpgrade, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipRepaired, this);

		if(shipIcon != null)
		{
			shipIconOriginalTextureSize = new Vector2(shipIcon.width, shipIcon.height);
		}
	}

    void Start() {
        CalculateCharacterSize();
    }

    /// <summary>
    /// RequestCharactersInTexture must run first, because GetCharacterInfo only reports glyphs
    /// already rasterized in the font texture. Without it the width could come back as 0. The width
    /// of '8' then stands in for every digit.
    /// </summary>
    void CalculateCharacterSize() {
        if (healthLabel != null) {
            Font font = healthLabel.trueTypeFont;
            char c = '8';
            font.RequestCharactersInTexture(c + "", healthLabel.fontSize, healthLabel.fontStyle);
            CharacterInfo info;
            font.GetCharacterInfo(c, out info, healthLabel.fontSize, healthLabel.fontStyle);

            characterSize = info.glyphWidth;
        }
    }

    void OnDestroy() {
        // Unsubscribing is skipped when the manager instance is already gone.
        if (EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShowUpgrade, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipRepaired, this);
        }

        currentShip = null;
        maxShipLevel = null;
        healthLabel = null;
        healthBar = null;
        healthPlusBar = null;
        healthPlusLabel = null;
        energyLabel = null;
        energyBar = null;
        energyPlusBar = null;
        energyPlusLabel = null;
        defenseMarks = null;
        attackMarks = null;
        droneMarks = null;
        defenseMarksFill = null;
        attackMarksFill = null;
        droneMarksFill = null;
        healthRoot = null;
        energyRoot = null;
        roomsRoot = null;
        shipOptions = null;
        shipIcon = null;
    }

    void Update() {
        if (currentShip != null) {
            // While REPAIRING, currentHP changes over time, so the bar is refreshed each frame. In
            // other states it refreshes only when CurrentState differs from lastState.
            if (currentShip.CurrentState == ShipData.EState.REPAIRING || lastState != currentShip.CurrentState) {
                UpdateHealthBar(currentShip.currentHP);
            }
        }
    }

    /// <summary>
    /// Runs on a language change, when the font and its glyph widths may change. The label is
    /// cleared, the digit width is measured again, and the health text is redrawn.
    /// </summary>
    private void OnLocalize() {
        if (healthLabel != null)
            healthLabel.text = string.Empty;

        CalculateCharacterSize();

        if (currentShip != null) {
            UpdateHealthBar(currentShip.currentHP);
        }
    }

    public void SetLockSymbolVisible(bool value, Transform follow = null) {
        if (lockSymbol != null) {
            lockSymbol.SetActive(value);

            if (follow != null) {
                Follow3D follow3D = lockSymbol.GetComponent<Follow3D>();
                if (follow3D != null) {
                    follow3D.follow = follow;
                }
            }
        }
    }

    /// <summary>
    /// The fill is currentHP over maxHP, for example 150 / 200 = 0.75. The health frame is then
    /// placed to the right of the label at digit width times text length plus 10. For example,
    /// width 12 and "150" give 12 * 3 + 10 = 46 units. The width is measured again here if it is
    /// still 0.
    /// </summary>
    public void UpdateHealthBar(int currentHP) {
        if (currentShip != null) {
            healthBar.fillAmount = (float)currentHP / (float)currentShip.maxHP;

            if (healthLabel != null) {
                string hpText = currentHP.ToString();
                healthLabel.text = hpText;

                if (healthFrame != null) {
                    if (characterSize == 0) {
                        CalculateCharacterSize();
                    }

                    healthFrame.transform.localPosition = healthLabel.transform.localPosition + Vector3.right * (characterSize * hpText.Length + 10);
                }
            }

            // Recording the state here stops Update from redrawing again until the state changes.
            lastState = currentShip.CurrentState;
        }
    }

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch(type) {
			case EventManager.EventName.ShipSlotSelected: {
				ShipSlotSelected slot = ev as ShipSlotSelected;
				SetShipInfo(slot.ship);
			} break;

			case EventManager.EventName.HangarUpgradeShip: {
				HangarUpgradeShip hangarUpgrade = ev as HangarUpgradeShip;
				// An upgrade refreshes the panel only when its sid matches the ship on display.
				if(currentShip.sid == hangarUpgrade.upgrade.sid) {
					SetShipInfo(hangarUpgrade.upgrade);
				}
			} break;

			case EventManager.EventName.HangarShowUpgrade: {
				HangarShowUpgrade showUpgrade = ev as HangarShowUpgrade;
                // The displayed ship is replaced by the user's current ship before the comparison
                // is drawn.
                currentShip = InstanceManager.MyUserData.currentShip;
                SetCompareShips(currentShip, showUpgrade.shipUpgrade);
			} break;

            case EventManager.EventName.ShipRepaired: {
                ShipRepaired shipRepaired = (ev as ShipRepaired);
                // The object casts force a reference comparison, so only the very instance on
                // display triggers a redraw, not another object for the same ship.
                if((object)shipRepaired.ship == (object)currentShip) {
                    UpdateHealthBar(currentShip.currentHP);
                }
            }break;
		}
	}

	/// <summary>
	/// Fills every widget for one ship and hides the "plus" bars and labels left over from
	/// comparison mode. A null ship only clears currentShip and leaves the widgets as they were.
	/// </summary>
	public void SetShipInfo(ShipData ship) {
		currentShip = ship;

		if(currentShip != null) {
			maxShipLevel = DefinitionsManager.Instance.GetMaxLevelByType("ships", currentShip.shipDefinition.Get("type"));

            if (shipInfo == null && infoPanelPrefab != null) {
                GameObject panelInfo = NGUITools.AddChild(infoPanelAnchor, infoPanelPrefab);
                panelInfo.transform.localPosition = Vector3.zero;
                panelInfo.transform.localScale = Vector3.one;
                shipInfo = panelInfo.GetComponent<HangarShipInfo>();
            }

            // The info panel gets the next level id, or -1 at max level. For example, levelId 3
            // with a max of 5 passes 4, and levelId 5 passes -1.
            if (shipInfo != null)
                shipInfo.SetShip(currentShip, currentShip.shipDefinition.Get<int>("levelId") < maxShipLevel.GetAsInt("levelId", 0) ? currentShip.shipDefinition.Get<int>("levelId") + 1 : -1);

            if (shipLevel != null) {
				shipLevel.Tid = "TID_HANGAR_SHIP_LEVEL";
				shipLevel.SetUParamText(0, ship.shipDefinition.Get("levelId"));
				shipLevel.MarkAsChanged();
			}

			if(shipName != null) {
				shipName.Tid = ship.shipDefinition.Get("tidName");
			}

			if(healthPlusBar != null) {
				healthPlusBar.enabled = false;
			}

			if(healthPlusLabel != null) {
				healthPlusLabel.enabled = false;
			}

            UpdateHealthBar(currentShip.currentHP);

			if(energyLabel != null) {
				// The "#." format prints no digits for 0, so an energy of 0 leaves the label
				// empty, while 120 shows "120".
				energyLabel.text = currentShip.maxEnergy.ToString("#.");
			}

			if(energyBar != null) {
				// The single-ship view always shows a full energy bar, with no comparison share.
				energyBar.fillAmount = 1f;
			}

			if(energyPlusBar != null) {
				energyPlusBar.enabled = false;
			}

			if(energyPlusLabel != null) {
				energyPlusLabel.enabled = false;
			}

			// ROOMS AND DRONES
			UpdateNumRooms();
			UpdateNumDrones();

			if(shipIcon != null) {
				string texturePath = RulesManager.Instance.GetShipIconTexturePath(ship.shipDefinition);
				MyUtils.LoadTexture(texturePath, shipIcon);

				if(shipIcon.mainTexture != null) {
					shipIcon.gameObject.SetActive(true);
					shipIcon.MakePixelPerfect();
					// Rescales the icon against the size captured in Awake, after MakePixelPerfect
					// set its native size.
					MyUtils.OptimizeImageScale(shipIcon, shipIconOriginalTextureSize);
				}
			}
		}
	}

	/// <summary>
	/// For each index, the mark is enabled only below the max-level count. The slot is blue and
	/// filled if the current ship has it, and white and filled if only compareShip has it.
	/// Otherwise it is a blue outline while the max level still allows it. Example: max 4, current
	/// 2, upgrade 3 and 5 marks give two blue filled, one white filled, one blue outline and one
	/// disabled.
	/// </summary>
	void UpdateNumRooms(ShipData compareShip = null) {
		int defenseCount;
		int numDefenseRooms = maxShipLevel.GetAsInt("maxDefenseRooms", 0);

		defenseCount = defenseMarks.Count;
		for(int i = 0; i < defenseCount; i++) {
			UISprite sprite = defenseMarks[i];
			sprite.enabled = (i < numDefenseRooms);

			UISprite filledSprite = defenseMarksFill[i];
			if(i < currentShip.maxDefenseRooms) {
				sprite.color = ELECTRIC_BLUE;
                // hacemos visibles las que están marcadas como "filled"
                filledSprite.gameObject.SetActive(true);
				filledSprite.color = ELECTRIC_BLUE_FILLED;
			}
			// Compare mode
			else if(compareShip != null && i < compareShip.maxDefenseRooms) {
                sprite.color = Color.white;
                filledSprite.gameObject.SetActive(true);
                filledSprite.color = Color.white;
            }
			else if(i < numDefenseRooms) {
                sprite.color = ELECTRIC_BLUE;
                filledSprite.gameObject.SetActive(false);
            } else {
                filledSprite.gameObject.SetActive(false);
            }
		}

		// Attack rooms follow the same four cases as defense rooms.
		int maxAttackRooms = maxShipLevel.GetAsInt("maxAttackRooms", 0);
		int attackCount = attackMarks.Count;
		for(int j = 0; j < attackCount; j++) {
			UISprite sprite = attackMarks[j];
			sprite.enabled = (j < maxAttackRooms);

			UISprite filledSprite = attackMarksFill[j];
			if(j < currentShip.maxAttackRooms) {
				sprite.color = ELECTRIC_BLUE;
                // hacemos visibles las que están marcadas como "filled"
                filledSprite.gameObject.SetActive(true);
				filledSprite.color = ELECTRIC_BLUE_FILLED;
			} else if(compareShip != null && j < compareShip.maxAttackRooms) {
                sprite.color = Color.white;
                filledSprite.gameObject.SetActive(true);
                filledSprite.color = Color.white;
            }
			else if(j < maxAttackRooms) {
                sprite.color = ELECTRIC_BLUE;
                filledSprite.gameObject.SetActive(false);
            } else {
                filledSprite.gameObject.SetActive(false);
            }
		}
	}

	/// <summary>
	/// Drones use the same four cases, with maxDrones as the limits.
	/// </summary>
	void UpdateNumDrones(ShipData compareShip = null) {
		int numDrones = maxShipLevel.GetAsInt("maxDrones", 0);
		int droneCount = droneMarks.Count;
		for(int i = 0; i < droneCount; i++) {
			UISprite sprite = droneMarks[i];
			sprite.enabled = (i < numDrones);

			UISprite filledSprite = droneMarksFill[i];
			if(i < currentShip.maxDrones ) {
                filledSprite.gameObject.SetActive(true);
				filledSprite.color = ELECTRIC_BLUE_FILLED;
                sprite.color = ELECTRIC_BLUE;
            } else if(compareShip != null && i < compareShip.maxDrones) {
                filledSprite.gameObject.SetActive(true);
                filledSprite.color = Color.white;
                sprite.color = Color.white;
            } else if(i < numDrones) {
                filledSprite.gameObject.SetActive(false);
                sprite.color = ELECTRIC_BLUE;
            } else {
                filledSprite.gameObject.SetActive(false);
            }
		}
	}

	/// <summary>
	/// Draws the current ship's stats as a share of the upgrade's stats, with the difference as a
	/// "+" label. For example, maxHP 200 against 250 gives a fill of 0.8 and "+50". A label whose
	/// difference is 0 or less is hidden. maxShipLevel is not reloaded here.
	/// </summary>
	public void SetCompareShips(ShipData current, ShipData upgrade) {
		currentShip = current;

		if(healthPlusBar != null) {
			healthPlusBar.enabled = true;
		}

		if(healthBar != null) {
			healthBar.fillAmount = (float)current.maxHP / (float)upgrade.maxHP;
		}

		int plus = (upgrade.maxHP - current.maxHP);
		if(healthPlusLabel != null) {
			healthPlusLabel.enabled = (plus > 0);
			healthPlusLabel.text = "+" + plus.ToString("#.");
		}

		if(energyPlusBar != null) {
			energyPlusBar.enabled = true;
		}

		if(energyBar != null) {
			energyBar.fillAmount = (float)current.maxEnergy / (float)upgrade.maxEnergy;
        }

        if (energyPlusLabel != null) {
			// plus is reused for the energy difference, computed only when the energy label
			// exists.
			plus = upgrade.maxEnergy - current.maxEnergy;
			energyPlusLabel.enabled = (plus > 0);
			energyPlusLabel.text = "+" + plus.ToString("#.");
		}

		UpdateNumRooms(upgrade);
		UpdateNumDrones(upgrade);
	}

	/// <summary>
	/// Returns "+5" for 5, "-3" for -3, and an empty string for 0.
	/// </summary>
	string GetSignedText(int v) {
		if(v > 0) {
			return "+" + v;
		} else if(v < 0) {
			return v.ToString();
		}
		return string.Empty;
	}
}
