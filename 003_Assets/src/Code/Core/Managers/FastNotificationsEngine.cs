/*
 * Queues toast notifications and animates them through a single pooled on-screen slot. Launch
 * appends to a first-in-first-out list. Once RenderInit has built the slot, each RenderUpdate call
 * advances the slot's state machine and takes the next queued item no sooner than 1.5 seconds
 * after the previous one was taken. Sprite icons and icon-less items slide in at once. Prefab and
 * texture icons load asynchronously and slide in from the load callback, which finds its slot
 * through loadingToIndex. When the slide-in tween ends, the same tween plays in reverse after a
 * 2-second delay, and the slot goes back to waiting.
 */
using UnityEngine;
using System.Collections.Generic;

public class FastNotificationsEngine
{
	/// <summary>
	/// Chooses how iconId is resolved. SPRITE expects an atlas resource path and a sprite name
	/// joined by ':'. The two RESOURCE_ID kinds pass iconId to the asset loader's asynchronous
	/// load.
	/// </summary>
	public enum EIconType
	{
		SPRITE,
		RESOURCE_ID_PREFAB,
		RESOURCE_ID_TEXTURE
	}

	/// <summary>
	/// Per-slot lifecycle read by RenderUpdate. LOADING has no case there, so a slot in it stays
	/// put until PrefabCallback or TextureCallback moves it on.
	/// </summary>
	public enum EState
	{
		WAITTING,
		APPEAR,
		LOADING,
		READABLE,
		DISAPPEAR
	}

	private class Notification
    {
        public string iconId;
        public string titleStr;
		public string bodyStr;
		public EIconType iconType;
    }

	/// <summary>
	/// Measured from when the previous notification was taken off the queue, not from when it
	/// finished showing.
	/// </summary>
	private readonly float MINIMUM_SECONDS_BETWEEN_NOTIFICATIONS = 1.5f;
	private bool initDone = false;
	private float rightBorder = 0;
	private float width = 0;
	private float height = 0;
	private float renderWidth = 0;
	
	/// <summary>
	/// Filled at the end by Launch and drained from index 0 by GetAndRemoveNextNotification, so
	/// items show in launch order.
	/// </summary>
	private List<Notification> notificationsList = new List<Notification>();
	
	/// <summary>
	/// Holds exactly one slot, so notifications show strictly one at a time. RenderInit fills the
	/// entry, and nothing may read it before that.
	/// </summary>
	private FastNotificationView[] slots = new FastNotificationView[1];
	private float lastNotificationLaunchedTime = Time.time;
	/// <summary>
	/// Maps the id returned by AssetLoader.LoadAsync to the slot index waiting for it, so the
	/// callbacks know which slot to finish. Dictionary.Add throws if the same id is added twice.
	/// </summary>
	private Dictionary<int,int> loadingToIndex = new Dictionary<int, int>();
	
	public FastNotificationsEngine()
	{
	}
	
	/// <summary>
	/// Queues a text-only item. iconId stays null, and RenderUpdate answers that by reloading the
	/// slot's originalTexture.
	/// </summary>
	public void Launch (string titleStr, string bodyStr)
	{
		Notification notification = new Notification();
		notification.titleStr = titleStr;
		notification.bodyStr =  bodyStr;
		notificationsList.Add(notification);
	}
	
	public void Launch (string titleStr, string bodyStr, string iconId, EIconType iconType)
	{
		Notification notification = new Notification();
		notification.titleStr = titleStr;
		notification.bodyStr =  bodyStr;
		notification.iconId = iconId;
		notification.iconType = iconType;
		notificationsList.Add(notification);
	}
	
	/// <summary>
	/// Returns null both before RenderInit succeeds and on an empty queue. Queued items are kept
	/// until initialization is done.
	/// </summary>
	private Notification GetAndRemoveNextNotification()
	{
		if (!initDone) {
			return null;
		}
		
		Notification notification = null;
		
		if (notificationsList.Count>0)
		{
			notification = notificationsList[0];
			notificationsList.RemoveAt(0);
		}
		
		return notification;
	}
	
	/// <summary>
	/// True while anything is queued or the slot is in any state other than WAITTING, LOADING
	/// included. It reads slots directly, so it needs RenderInit to have filled them.
	/// </summary>
	public bool IsThereAnyNotificationPending()
	{
		bool somethingIsCookingUp = (notificationsList != null && notificationsList.Count > 0);
		if (!somethingIsCookingUp)
		{
			for(int i = 0 ; i < slots.Length ; i++)
			{
				if (slots[i].state != EState.WAITTING)
				{
					somethingIsCookingUp = true;
					break;
				}
			}
		}
		return somethingIsCookingUp;
	}
	
	/// <summary>
	/// Builds one view per slot from the prefab, parents it under parentGameObject and parks it
	/// hidden at the right border. The UIRoot is looked up from the parent first, then among active
	/// roots. Without one, initDone stays false and RenderUpdate does nothing. Example: a pixel
	/// adjustment of 1.2 and a screen 1136 pixels wide give renderWidth 1363.2 and rightBorder
	/// 681.6.
	/// </summary>
	public void RenderInit (GameObject fastNotificationPrefab, GameObject parentGameObject)
	{
		initDone = false;
		
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(parentGameObject);
		if (uiRoot == null)
		{
			UIRoot[] uiRoots = NGUITools.FindActive<UIRoot>();
			if (uiRoots.Length>0)
			{
				uiRoot = uiRoots[0];
			}
		}
		
		if (uiRoot != null)
		{
			renderWidth = uiRoot.GetPixelSizeAdjustment(Screen.height)*Screen.width;
			rightBorder = renderWidth/2;
			
			float  yofset = 384;

			for(int i=0; i<slots.Length; i++)
			{
				GameObject fastNotificationGameObj = (GameObject)Object.Instantiate(fastNotificationPrefab);
				
				// width and height come from the first instance only and are reused for every
				// slot's slide distance and vertical spacing.
				if (i==0)
				{
					UIWidget widget = fastNotificationGameObj.GetComponent<UIWidget>();
					if (widget != null)
					{
						width = widget.width;
						height = widget.height;
					}					
				}
				
				fastNotificationGameObj.transform.parent =  parentGameObject.transform;
				fastNotificationGameObj.transform.localScale = Vector3.one;
				fastNotificationGameObj.transform.localPosition = new Vector3(rightBorder, yofset, 0);
				fastNotificationGameObj.SetActive(false);
				
				slots[i] = fastNotificationGameObj.GetComponent<FastNotificationView>();
				// Each slot keeps its own y. The value starts at 384 and steps down by one widget
				// height per slot.
				slots[i].y = yofset;
				yofset -= height;
			}
						
			initDone = true;
		}
	}
	
	/// <summary>
	/// Must run every frame. For each slot, WAITTING takes the next item once the spacing has
	/// passed. APPEAR starts the reverse tween when the slide-in ends, and DISAPPEAR hides the slot
	/// when that ends.
	/// </summary>
	public void RenderUpdate ()
	{
		if (!initDone)
		{
			return;
		}
			
		for(int i=0; i<slots.Length; i++)
		{
			switch (slots[i].state)
			{
			case EState.WAITTING:				
				{
					// This break leaves only the switch, so the loop goes on to the next slot.
					if ((Time.time-lastNotificationLaunchedTime)<MINIMUM_SECONDS_BETWEEN_NOTIFICATIONS)
					{
						break;
					}
					
					Notification notification = GetAndRemoveNextNotification();
					if (notification != null)
					{						
						slots[i].gameObject.SetActive(true);
						// Stamped on dequeue, so the time an asynchronous icon load takes counts
						// toward the 1.5-second gap.
						lastNotificationLaunchedTime = Time.time;
						slots[i].titleLabel.text = notification.titleStr;
						slots[i].bodyLabel.text = notification.bodyStr;
						
						slots[i].RemoveIconPrefab();
						
						if (notification.iconId != null)
						{
							switch (notification.iconType)
							{
							case EIconType.SPRITE:
								{
									// Slide-in target x is rightBorder minus the widget width. For
									// example, rightBorder 681.6 and width 400 give x 281.6.
									slots[i].tweenPosition = TweenPosition.Begin(slots[i].gameObject, 0.5f, new Vector3(rightBorder-width, slots[i].y, 1));
									slots[i].tweenPosition.method = UITweener.Method.EaseOut;
									slots[i].tweenPosition.delay = 0f;

									slots[i].iconSprite.gameObject.SetActive(true);
									slots[i].iconTexture.gameObject.SetActive(false);

									// The id must contain ':'. For example,
									// 'Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_coins'
									// loads that atlas and picks the sprite icon_coins.
									string[] tmp = notification.iconId.Split(':');
									GameObject atlasGO = Resources.Load(tmp[0]) as GameObject;
									if (atlasGO != null)
									{
										slots[i].iconSprite.enabled = true;
										slots[i].iconSprite.atlas = atlasGO.GetComponent<UIAtlas>();
										slots[i].iconSprite.spriteName = tmp[1];
										slots[i].iconSprite.MakePixelPerfect();					
										MyUtils.OptimizeImageScale(slots[i].iconSprite, slots[i].originalSpriteSize);
									} else{
										// A missing atlas only logs; the slide-in already started
										// still runs and the slot still moves to APPEAR.
										Debug.Log("Atlas "+tmp[0]+"not found");
									}
									
									slots[i].iconsGrid.Reposition();

									slots[i].state = EState.APPEAR;
								}
								break;

							case EIconType.RESOURCE_ID_PREFAB:
								{
									slots[i].iconSprite.gameObject.SetActive(false);
									slots[i].iconTexture.gameObject.SetActive(false);

									slots[i].state = EState.LOADING;
									// The slot waits in LOADING, and PrefabCallback starts the
									// slide-in later.
									loadingToIndex.Add(InstanceManager.AssetLoader.LoadAsync(notification.iconId, new AssetLoader.Callback(PrefabCallback)), i);
								}
								break;

							case EIconType.RESOURCE_ID_TEXTURE:
								{
									slots[i].iconSprite.gameObject.SetActive(false);
									slots[i].iconTexture.gameObject.SetActive(true);

									slots[i].state = EState.LOADING;
									loadingToIndex.Add(InstanceManager.AssetLoader.LoadAsync(notification.iconId, new AssetLoader.Callback(TextureCallback)), i);
								}
							    break;
							}
						} else{
							// With no icon id, the slot shows its originalTexture again and is
							// sized only when a texture actually loaded.
							slots[i].tweenPosition = TweenPosition.Begin(slots[i].gameObject, 0.5f, new Vector3(rightBorder-width, slots[i].y, 1));
							slots[i].tweenPosition.method = UITweener.Method.EaseOut;
							slots[i].tweenPosition.delay = 0f;
							
							slots[i].iconSprite.gameObject.SetActive(false);
							slots[i].iconTexture.gameObject.SetActive(true);
							
							MyUtils.LoadTexture(slots[i].originalTexture, slots[i].iconTexture);
														
							if (slots[i].iconTexture.mainTexture != null)
							{
								slots[i].iconTexture.MakePixelPerfect();
								MyUtils.OptimizeImageScale(slots[i].iconTexture, slots[i].originalTextureSize);
							}
							
							slots[i].iconsGrid.Reposition();

							slots[i].state = EState.APPEAR;
						}
					}
				}
				break;
				
			case EState.APPEAR:
				{
					// A disabled tween means the slide-in has finished. Reusing the same tweener
					// in reverse with a 2-second delay keeps the notification on screen for 2
					// seconds before it slides back out.
					if (!slots[i].tweenPosition.enabled)
					{
						slots[i].tweenPosition.delay = 2f;
						slots[i].tweenPosition.PlayReverse();					
						slots[i].state = EState.DISAPPEAR;	
					}
				}
				break;
				
			case EState.DISAPPEAR:
				// Once the reverse tween ends, the tween reference is dropped and the slot is free
				// for the next queued item.
				if (!slots[i].tweenPosition.enabled)
				{
					slots[i].tweenPosition = null;
					slots[i].state = EState.WAITTING;					
					slots[i].gameObject.SetActive(false);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Ignores ids not in loadingToIndex. Otherwise it starts the slide-in, drops the mapping, and
	/// places an instance of the prefab beside iconTexture, scaled to fit it.
	/// </summary>
	private void PrefabCallback (UnityEngine.Object resource, int id)
	{
        if(loadingToIndex.ContainsKey(id))
        {
			int index = loadingToIndex[id];

			slots[index].tweenPosition = TweenPosition.Begin(slots[index].gameObject, 0.5f, new Vector3(rightBorder-width, slots[index].y, 1));
			slots[index].tweenPosition.method = UITweener.Method.EaseOut;
			slots[index].tweenPosition.delay = 0f;

			loadingToIndex.Remove(id);
			
			UITexture referenceTexture = slots[index].iconTexture;
		
            GameObject prefab = resource as GameObject;
            if (prefab != null)
            {
				GameObject go = NGUITools.AddChild(referenceTexture.transform.parent.gameObject,  prefab);
				go.transform.localPosition = Vector3.zero;

				Rect contRect = MyUtils.GetContainerRect(go);
				float diffWidth = contRect.width - referenceTexture.width;
				float diffHeight = contRect.height - referenceTexture.height;
				float prefabScaleNotOutRect = 1;
				
				// Scales by the side that overflows the texture more. Example: a 200x100 container
				// and a 100x100 texture give diffWidth 100 > diffHeight 0, so the scale is 100/200
				// = 0.5 and the instance becomes 100x50.
				if (diffWidth > diffHeight)
				{
					prefabScaleNotOutRect = referenceTexture.width/contRect.width;
				} else{
					prefabScaleNotOutRect = referenceTexture.height/contRect.height;
				}

				// A zero-size container makes the division infinite, so the scale falls back to 1.
				if (float.IsInfinity(prefabScaleNotOutRect))
				{
					prefabScaleNotOutRect = 1;
				}
              
				go.transform.localScale = Vector3.one*prefabScaleNotOutRect;
				
				MyUtils.AddDepth(go, referenceTexture.depth);

				slots[index].iconPrefab = go;
				prefab = null;
				
				slots[index].iconsGrid.Reposition();

				slots[index].state = EState.APPEAR;
            }
			else{
				// When the resource is not a GameObject, no icon is added and the slot is set back
				// to WAITTING.
				slots[index].state = EState.WAITTING;
			}
        }
	}

	/// <summary>
	/// Finishes a texture-icon load. If the load returns no Texture2D, the widget keeps whatever
	/// mainTexture it had and the slot still slides in.
	/// </summary>
	private void TextureCallback (UnityEngine.Object resource, int id)
	{
        if(loadingToIndex.ContainsKey(id))
        {
			int index = loadingToIndex[id];
			slots[index].tweenPosition = TweenPosition.Begin(slots[index].gameObject, 0.5f, new Vector3(rightBorder-width, slots[index].y, 1));
			slots[index].tweenPosition.method = UITweener.Method.EaseOut;
			slots[index].tweenPosition.delay = 0f;

			Texture2D texture = resource as Texture2D;
			if (texture != null)
			{
				slots[index].iconTexture.mainTexture = texture;
			}
			
			if (slots[index].iconTexture.mainTexture != null)
			{
				slots[index].iconTexture.MakePixelPerfect();
				MyUtils.OptimizeImageScale(slots[index].iconTexture, slots[index].originalTextureSize);
			}
			
			slots[index].iconsGrid.Reposition();

			slots[index].state = EState.APPEAR;
        }
	}
}
