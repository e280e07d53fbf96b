/*
 * Plays the pack-opening sequence for a bought item inside this popup. Once the popup's own open
 * animation is done, LoadAnim instantiates the box prefab named by the item definition, adds a
 * hidden finger hint and starts a timer coroutine. The pack is then opened by that timer, by a
 * downward drag or by the back button, all through OpenPack. Update closes the popup when the box
 * controller reports its animation finished, and meanwhile drives the finger hint through a
 * looping state machine. The static ignoreBackButton is raised when the pack opens and cleared on
 * destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PopupOpenPack : Popup 
{
	private Animator animator;
	private GameObject openAnimation;
	
	private ShopOpenBoxController boxController;
	
	private float fingerTimer;
	private int fingerState;
	private bool fingerAnimFinished;
	
	private GameObject fingerGO;
	private float timeToShowFinger;
	
	private IEnumerator openPackProcess;

	private string itemBought = "marichochi";

	public float fingerWaitStart = 1.5f;
	public float fingerWaitEnd = 1f;
	
	public static bool ignoreBackButton = false;
	
	public void Setup(string _itemBought, float _timeToShowFinger)
	{
		if(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			// On the FACEBOOK source platform the finger hint is switched off: state -1 matches no
			// case in Update, so the finger is never shown.
			fingerState = -1;
			_timeToShowFinger = 1000000;
		}		
		
		itemBought = _itemBought;
		timeToShowFinger = _timeToShowFinger;
	}
	
	private bool hasToOpen = true;
	
	private void LoadAnim()
	{
		// Without an item name or a matching definition, no box, finger or timer is created.
		if(!string.IsNullOrEmpty(itemBought))
		{
			DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
			if(definition != null)
			{
				string boxName = "pack_destroyer_box_002";
				if(definition.Has("assetName"))
				{
					boxName = definition.Get("assetName");
				}
				GameObject prefab = Resources.Load("Prefabs/Shop_pack_destroyer_2d/" + boxName) as GameObject;
				
				openAnimation = NGUITools.AddChild(root, prefab);
				openAnimation.transform.localScale = Vector3.one*105;
				openAnimation.transform.localPosition = Vector3.zero;
				
				animator = openAnimation.GetComponent<Animator>();
				boxController = openAnimation.GetComponent<ShopOpenBoxController>();
				
				// Every sprite and SortingLayer2D under the box has its order raised by 10.
				SpriteRenderer[] itemSpritesAnimator = openAnimation.GetComponentsInChildren<SpriteRenderer>();
				for(int i = 0; i < itemSpritesAnimator.Length; ++i)
				{
					SpriteRenderer ir = itemSpritesAnimator[i];
					ir.sortingOrder += 10;
				}
				
				SortingLayer2D[] sorters = openAnimation.GetComponentsInChildren<SortingLayer2D>();
				for(int i = 0; i < sorters.Length; ++i)
				{
					sorters[i].orderInLayer += 10;
				}
				
				
				GameObject fingerPrefab = Resources.Load("Prefabs/Shop_pack_destroyer_2d/pack_destroyer_box_finger") as GameObject;
				if(fingerPrefab != null)
				{
					fingerGO = NGUITools.AddChild(openAnimation, fingerPrefab);
					fingerGO.SetActive(false);
				}
				
				// The enumerator is kept so that OpenPack can stop the pending timer when the pack
				// is opened some other way.
				openPackProcess = OpenPackByTime();
				StartCoroutine(openPackProcess);
			}
		}
	}
	
	public override void OnDestroy()
	{
		animator = null;
		openAnimation = null;
		
		ignoreBackButton = false;
		
		base.OnDestroy();
	}

	protected override void OnOpenAnimationDone()
	{
		base.OnOpenAnimationDone();
		LoadAnim();
	}

	
	public override void OnBackPressed()
	{
		// The first back press opens the pack. A later press skips ahead by showing the explosion
		// and opening the box, then runs the base back handling.
		if(hasToOpen)
		{
			OpenPack();
		}
		else
		{
			if(animator != null)
			{
				ShopOpenBoxController boxController = animator.GetComponent<ShopOpenBoxController>();
				if(boxController != null)
				{
					boxController.ShowExplosion();
					boxController.OpenBox();
				}
			}
			base.OnBackPressed();
		}
	}
	
	
	private void OpenPack()
	{
		if(animator != null)
		{
			animator.SetBool("BoxTouched", true);
		}
		if(fingerGO != null)
		{
			fingerState = -1;
			fingerGO.SetActive(false);
			
			fingerGO = null;
		}
		// Clearing hasToOpen sends any further back press down the skip path.
		hasToOpen = false;
		StopCoroutine(openPackProcess);
		
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.SliceRoomPack);
		
		ignoreBackButton = true;
	}
	
	
	private IEnumerator OpenPackByTime()
	{
		// Auto-open delay: 1 second on FACEBOOK, 10 seconds elsewhere.
		float seconds = (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)? 1 : 10;
			
		yield return new WaitForSeconds(seconds);
		
		OpenPack();
	}
	
	
	private Vector3 mousePosition = Vector3.zero;
	
	public void OnDragEnter()
	{
		mousePosition = MyUtils.GetMousePosition();
	}
	
	public void OnDragOut()
	{
		// The pack opens only if the pointer leaves with a smaller y than it had at OnDragEnter,
		// and only once the box has loaded.
		if(MyUtils.GetMousePosition().y < mousePosition.y && animator != null)
		{
			OpenPack();
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		// Checked every frame. As soon as the box animation reports finished, the new-items list
		// is reset and the popup closes.
		if(boxController != null && boxController.animationFinished)
		{
			InstanceManager.ShopManager.exclamationMark.ResetNewItemsList();
			Close(true);
		}
		
		if(fingerGO != null)
		{
			fingerTimer += Time.deltaTime;
			TweenPosition fingerTween = fingerGO.GetComponent<TweenPosition>();
			if(fingerTween != null)
			{
				// States: 0 resets the timer, 1 waits timeToShowFinger, 2 shows the finger at the
				// tween start and plays it, 3 waits for the tween's finished callback, 4 waits
				// fingerWaitEnd and rewinds, and 5 waits fingerWaitStart, then loops back to 2.
				// With the defaults, each run ends and the finger replays 2.5 seconds later.
				switch(fingerState)
				{
				case 0:
					fingerTimer = 0f;
					fingerState ++;
					break;
					
				case 1:
					if(fingerTimer > timeToShowFinger)
					{
						fingerTimer = 0f;
						fingerState ++;
					}
					break;
					
				case 2:
					fingerGO.transform.localPosition = fingerTween.from;
					fingerGO.transform.localRotation = new Quaternion(0f,0f,0.4f,0.9f);
					fingerGO.SetActive(true);
					fingerAnimFinished = false;
					fingerTween.SetOnFinished(OnFingerAnimFinised);
					fingerTween.PlayForward();
					
					fingerState ++;
					break;
					
				case 3:
					if(fingerAnimFinished)
					{
						fingerTimer = 0f;
						fingerState ++;
					}
					break;
					
				case 4:
					if(fingerTimer > fingerWaitEnd)
					{
						fingerTween.ResetToBeginning();
						
						fingerTimer = 0f;
						fingerState ++;
					}
					break;
					
				case 5:
					if(fingerTimer > fingerWaitStart)
					{
						fingerTimer = 0f;
						fingerState = 2;
					}
					break;
				}
			}
		}
	}
	
	
	private void OnFingerAnimFinised()
	{
		fingerAnimFinished = true;
	}
}
