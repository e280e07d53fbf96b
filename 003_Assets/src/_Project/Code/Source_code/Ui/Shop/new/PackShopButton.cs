/*
 * Shop tile for a room pack, driven by the definition's "sequenceContext". For "room_pack_2b",
 * SetInfo compares server time since the last free pack purchase with the rules' free time. It
 * either replaces the definition with the free pack or starts a countdown, which Update advances
 * each frame and ends by calling SetInfo again. Coupons from the rules turn the price into a free
 * label and stop the timer. The tile then counts the matching room pack elements for its items
 * label and instantiates a box prefab scaled to fit the placeholder texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class PackShopButton : ShopBox
{
	[System.Serializable]
	public struct SStripe
	{
		public GameObject stripe;
		public UILabel amount;
		public UILabel tier;
	}

	public SStripe[] stripes;

	public UILabel description;
	public UITexture boxTexture;
	GameObject currentBoxModel = null;

	/// <summary>
	/// Elapsed seconds since the last free pack purchase. It is seeded from server time in SetInfo,
	/// then increased by frame time in Update.
	/// </summary>
	double freeRoomTimer = 0;
	bool checkTimer = false;

	public UILabel timer;

	public GameObject timerContainer;

	public UILabel itemsAmount;

	public UILabel voucherTitleLabel;
	public UILabel voucherAmountLabel;
	public UISprite voucherCircle1Sprite;
	public UISprite voucherCircle2Sprite;

	public override void SetInfo(DefinitionNode _def)
	{
		base.SetInfo(_def);

		string sequenceContext = definition.Get("sequenceContext");
		if (sequenceContext == "room_pack_2b")
		{
			double serverTime = InstanceManager.RequestNetwork.GetServerTime();
			double lastPurchase = InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp;
			freeRoomTimer = serverTime - lastPurchase;
			if (freeRoomTimer >= RulesManager.Instance.GetFreeRoomPackTime())
			{
				// From here on, the free pack definition is what later reads use, but the local
				// sequenceContext still holds the original context for the coupon lookup.
				definition = RulesManager.Instance.GetFreePack();
				timerContainer.gameObject.SetActive(false);
				checkTimer = false;
			}
			else
			{
				timerContainer.gameObject.SetActive(true);
				checkTimer = true;
			}
		}
		else
		{
			timerContainer.gameObject.SetActive(false);
			checkTimer = false;
		}

		if (definition.Has("tidDesc"))
		{
			description.Tid = definition.Get("tidDesc");
		}
		else
		{
			description.text = string.Empty;
		}

		int coupons = RulesManager.Instance.GetRoomPacksFreeCoupons(sequenceContext);
		// The parent of the first voucher circle is treated as the voucher group. It is visible
		// only when the rules grant at least one coupon.
		voucherCircle1Sprite.gameObject.transform.parent.gameObject.SetActive(coupons > 0);
		if (!definition.Has("priceSC") && !definition.Has("pricePC"))
		{
			currencyValue.Tid = "TID_GENERAL_FREE";
			currencyIcon.gameObject.SetActive(false);
			InstanceManager.ShopManager.exclamationMark.RegisterSkuWithExclamationMarkGO(exclamationMark, definition.Get("sku"));
		}
		else if (coupons > 0)
		{
			// For example, 1 coupon shows just the free text, and 3 coupons show the free text
			// followed by " x3".
			currencyValue.text = Localization.Get("TID_GENERAL_FREE") + (coupons == 1 ? string.Empty : " x" + coupons);
			currencyIcon.gameObject.SetActive(false);
			InstanceManager.ShopManager.exclamationMark.RegisterSkuWithExclamationMarkGO(exclamationMark, definition.Get("sequenceContext"));

			if (coupons == 1)
				voucherTitleLabel.transform.localPosition = Vector3.zero;

			voucherAmountLabel.text = coupons > 1 ? "x" + coupons : string.Empty;
			voucherCircle1Sprite.color = GetPackColor(sequenceContext);
			voucherCircle2Sprite.color = GetPackColor(sequenceContext);

			timerContainer.gameObject.SetActive(false);
			checkTimer = false;
		}

		string boxModel = "box_01_shop_image";

		if (definition.Has("iconName"))
		{
			boxModel = definition.Get("iconName");
		}

		itemsAmount.text = Localization.ReplaceParameters("TID_PACK_ROOM_AMOUNT", new string[] { GetPackAmount().ToString() });

		GameObject boxModelObject = Resources.Load("Prefabs/Shop_pack_destroyer_2d/" + boxModel) as GameObject;
		if (boxModelObject != null)
		{
			// The previous model is destroyed first so that repeated SetInfo calls, including
			// those from Update, do not stack models.
			if (currentBoxModel != null)
				Object.Destroy(currentBoxModel);
			GameObject newBoxModel = NGUITools.AddChild(boxTexture.transform.parent.gameObject, boxModelObject);
			currentBoxModel = newBoxModel;
			Rect boxModelRect = MyUtils.GetContainerRect(newBoxModel);
			float widthW = boxModelRect.width - boxTexture.width;
			float heightW = boxModelRect.height - boxTexture.height;
			float scale = 1f;
			float boxModelRectw = boxModelRect.width;
			float boxModelRecth = boxModelRect.height;
			// A zero-sized model falls back to 1 so that the divisions below cannot divide by
			// zero.
			if (boxModelRectw == 0f)
				boxModelRectw = 1f;
			if (boxModelRecth == 0f)
				boxModelRecth = 1f;

			// The scale fits the axis where the model overshoots the placeholder more. For a
			// 200x100 model and a 100x100 texture, widthW is 100 and heightW is 0, so scale =
			// 100/200 = 0.5.
			if (widthW > heightW)
			{
				scale = boxTexture.width / boxModelRectw;
			}
			else
			{
				scale = boxTexture.height / boxModelRecth;
			}

			newBoxModel.transform.localScale = Vector3.one * scale;
			newBoxModel.transform.localPosition = boxTexture.transform.localPosition;
			boxTexture.gameObject.SetActive(false);
		}
	}

	private int GetPackAmount()
	{
		string context = definition.Get("sequenceContext");
		if (!string.IsNullOrEmpty(context))
		{
			// The count is the number of room pack element definitions whose "context" matches. It
			// is 0 when there is no context or the lookup returns null.
			List<DefinitionNode> roomPackElements = DefinitionsManager.Instance.GetDefinitionsListByVariable("roomPackElementDefinitions", "context", context);
			if (roomPackElements != null)
			{
				return roomPackElements.Count;
			}
		}
		return 0;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		description = null;
		boxTexture = null;
		stripes = null;
	}

	void Update()
	{
		if (checkTimer)
		{
			freeRoomTimer += Time.deltaTime;
			// When the countdown expires, the tile is rebuilt from the free pack. Whether timing
			// continues depends on that pack's context and a freshly recomputed server time
			// difference.
			if (freeRoomTimer >= RulesManager.Instance.GetFreeRoomPackTime())
			{
				SetInfo(RulesManager.Instance.GetFreePack());
			}
			else
			{
				if (timer != null)
				{
					// The remaining seconds are passed here. For example, a 3600 limit with 3000
					// elapsed passes 600.
					timer.text = MyUtils.formatTime((float)(RulesManager.Instance.GetFreeRoomPackTime() - freeRoomTimer), 3);
				}
			}
		}
	}

	private Color GetPackColor(string pack)
	{
		switch (pack)
		{
			case "room_pack_1":
			{
				return MyUtils.HexToColor("d7a16c");
			}
			case "room_pack_2":
			{
				return MyUtils.HexToColor("8dad41");
			}
			case "room_pack_2b":
			{
				return MyUtils.HexToColor("8dad41");
			}
			case "room_pack_3":
			{
				return MyUtils.HexToColor("4a9cb0");
			}
			case "room_pack_4":
			{
				return MyUtils.HexToColor("f87718");
			}
			// Contexts not listed above fall back to this default color.
			default:
			{
				return new Color(255, 255, 255);
			}
		}
	}
}
