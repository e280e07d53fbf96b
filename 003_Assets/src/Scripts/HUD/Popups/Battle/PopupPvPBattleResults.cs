/*
 * Runs the end-of-battle PvP results popup as a small state machine. Open sets Opening and hides
 * the widgets. The open animation sets Showing. Update then starts ShowingRoutine once the header
 * animator exists, and the routine reveals the title, ships, vs widgets and rewards before
 * reaching Ready. A tap during Showing skips straight to Ready. A tap in Ready either plays the
 * bonus transaction's currency animation or closes the popup. SetupVictory or SetupDefeat fills
 * the reward fields that CommonSetup, SetVisible and the routine read, and LoadHeaderPrefab picks
 * its header from isVictory as it stands when Start runs.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Class of the pvp battle result popup.
/// </summary>
public class PopupPvPBattleResults : Popup
{
	//--------------------------------------------------------------------------------------------------------------------//	
	// ENUM																											  //
	//--------------------------------------------------------------------------------------------------------------------//
	/// <summary>
	/// States enum.
	/// </summary>
	enum EState
	{
		None,
		Opening,
		Showing,
		Ready,
		PlayingBonusAnimation,
		End
	}
	
	/// <summary>
	/// Reasons enum.
	/// </summary>
	public enum EReason
	{
		KO,
		Disconnected,
		Retreat
	}
	
	//--------------------------------------------------------------------------------------------------------------------//	
	// CONSTANTS                                                                                                          //
	//--------------------------------------------------------------------------------------------------------------------//
	private const float SCALE_INIT = 2f;
	/// <summary>
	/// Used both as the length of each SetTween animation and as the pause between reward reveal
	/// steps in ShowingRoutine.
	/// </summary>
	private const float TWEEN_DURATION = 0.3f;
	
	//--------------------------------------------------------------------------------------------------------------------//	
	// PUBLIC MEMBERS                                                                                                     //
	//--------------------------------------------------------------------------------------------------------------------//	
	public UILabel title;
	
	public PlayerInfoViewInBattleResults player1;
	public PlayerInfoViewInBattleResults player2;
	
	public GameObject tapToContinue;
	
	/// <summary>
	/// Taken from the loaded header prefab. Update does not start ShowingRoutine until this is set.
	/// </summary>
	private Animator headerAnimator;
	public AudioClip headerSound;
	
	public GameObject vsRoot;
	public GameObject vsLabel;
	
	public UITweener vsLeft;
	public UITweener vsRight;
	
	public GameObject vsCircle;
	
	public TweenRotation vsCircleRotation;
	
	private bool isVictory = false;
	/// <summary>
	/// Set when Update starts ShowingRoutine, so the routine starts once; OnTap checks it before
	/// stopping this popup's coroutines.
	/// </summary>
	private bool playingShowingAnimation = false;
	/// <summary>
	/// Makes StartHeader activate the header and play its sound at most once, whether the routine
	/// or a skip to Ready gets there first.
	/// </summary>
	private bool headerStarted = false;
	
	// bonus //
	public GameObject bonusRoot;
	public GameObject bonusTitle;
	public VALLARAButton bonusButton;
	public GameObject bonusRewardRoot;
	public UISprite bonusRewardCurrency;
	public UILabel bonusRewardAmount;
	public UISprite bonusBackground;
	/// <summary>
	/// Null means no bonus; SetupVictory turns an empty string into null, so every check here
	/// compares only against null.
	/// </summary>
	private string bonusRawTransaction = null;
	
	private long factionScoreToGive = 0;
	private string factionSku = null;
	public GameObject factionScoreRoot;
	public UISprite factionScoreCurrency;
	public UILabel factionScoreAmount;
	
	public GameObject everyplayButton;
	
	public UISprite popupBackground;
	
	public Transform centerRoot;
	
	//--------------------------------------------------------------------------------------------------------------------//	
	// PRIVATE MEMBERS                                                                                                    //
	//--------------------------------------------------------------------------------------------------------------------//
	private EState state = EState.None;
	private EReason reason = EReason.KO;
	
	private string sfx = "sfx/Click_A";

	/// <summary>
	/// Countdown in seconds, read by Update only in PlayingBonusAnimation; -1 means no countdown is
	/// running.
	/// </summary>
	private float time = -1;

	//--------------------------------------------------------------------------------------------------------------------//	
	// PUBLIC METHODS																									  //
	//--------------------------------------------------------------------------------------------------------------------//
	/// <summary>
	/// Start this instance.
	/// </summary>
	protected override void	Start()
	{
		base.Start();

		// The coroutine runs on InstanceManager's component, so StopAllCoroutines in OnTap does
		// not cancel the header load.
		InstanceManager.Instance.StartCoroutine(LoadHeaderPrefab());
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	public override void	OnDestroy()
	{
		base.OnDestroy();
		
		title = null;
		
		player1 = null;
		player2 = null;
		
		tapToContinue = null;
		
		headerAnimator = null;
		headerSound = null;
		
		vsRoot = null;
		vsLabel = null;
		vsLeft = null;
		vsRight = null;
		
		vsCircle = null;
		
		vsCircleRotation = null;
		
		sfx = null;
		
		// bonus //
		bonusRoot = null;
		bonusTitle = null;
		bonusButton = null;
		bonusRewardRoot = null;
		bonusRewardCurrency = null;
		bonusRewardAmount = null;
		bonusBackground = null;
		bonusRawTransaction = null;
		
		factionSku = null;
		factionScoreRoot = null;
		factionScoreCurrency = null;
		factionScoreAmount = null;
		
		everyplayButton = null;
		
		popupBackground = null;
		
		centerRoot = null;
	}
	
	/// <summary>
	/// Sets the state.
	/// </summary>
	/// <param name="_value">State value.</param>
	private void	SetState(EState _value)
	{
		state = _value;
		
		// Each transition clears any pending countdown; PlayingBonusAnimation arms it again below.
		time = -1;

		switch (state)
		{
		case EState.Opening:	
				SetVisible(false);
			break;
		case EState.Ready:
			// A tap can skip ShowingRoutine before it calls StartHeader, so the header is started
			// here in that case.
			if (!headerStarted)
			{
				StartHeader();
			}
			
				SetVisible(true);
			break;
		case EState.PlayingBonusAnimation:
			if (tapToContinue != null)
			{
				NGUITools.SetActiveSelf(tapToContinue, false);
			}

			if (bonusRewardAmount != null)
			{
				// Applies the bonus transaction, reporting it as a league reward gain, before the
				// currency animation is shown.
				Transaction	tr = Transaction.GetTransactionTemp();
				tr.JoinRaw(bonusRawTransaction, false);
				tr.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.league_reward);
				tr.Perform(false);

				string				_currency	= Transaction.GetCurrencyInRawTransaction(bonusRawTransaction);
				long				_amount		= Transaction.GetAmountInRawTransactionAsLong(bonusRawTransaction);
				// The currencies fly out from the reward label's world position on the Over2D
				// layer.
				UISceneController.Instance.PlayCurrencies(_currency,
				                                          _amount,
														  bonusRewardAmount.transform.position, 
				                                          true, 
				                                          "Over2D", 
				                                          -1, 
				                                          null);

				if (bonusButton != null)
				{
					bonusButton.isEnabled = false;
				}
				
				// Update moves to End once these two seconds have elapsed.
				time = 2f;
			}
			else
			{
				// Without a reward label the transaction is not applied and the popup closes
				// straight away.
				SetState(EState.End);
			}
			break;
		case EState.End:
			Close(false);
			break;
		}
	}

	/// <summary>
	/// Raises the finish currencies animation event.
	/// </summary>
	private void	OnFinishCurrenciesAnimation()
	{
		time = 0f;

		SetState(EState.End);
	}
	
	/// <summary>
	/// Sets the player1 info.
	/// </summary>
	/// <param name="_name">Name.</param>
	/// <param name="_fbId">Facebook Identifier.</param>
	public void	SetPlayer1Info(string _name, string _fbId)
	{
		if (player1 != null)
		{
            player1.SetPlayerInfo(_name, _fbId, null);
		}
	}

	/// <summary>
	/// Sets the player1 rank.
	/// </summary>
	/// <param name="_rank">Rank.</param>
	public void SetPlayer1Rank(long _rank, bool promoted, bool demoted)
	{
		if (player1 != null)
		{
			// If both flags are true, promoted wins; the rank position is set either way.
			if (promoted)
			{
				player1.SetPromoted();
			}
			else if (demoted)
			{
				player1.SetDemoted();
			}

			player1.SetRankPosition(_rank);
		}
	}
	
	/// <summary>
	/// Sets the player1 score.
	/// </summary>
	/// <param name="_score">Score.</param>
	public void	SetPlayer1Score(long _score, int _scoreDiff)
	{
		if (player1 != null)
		{
			player1.SetScoreInfo(_score, _scoreDiff, true);
		}
	}
	
	/// <summary>
	/// Sets the player1 ship info.
	/// </summary>
	/// <param name="_ship">Ship.</param>
	public void SetPlayer1ShipInfo(ShipData _ship, System.Collections.Generic.List<RoomData> _rooms)
	{
		if (player1 != null)
		{
			player1.SetShipInfo(_ship);
			// Player1 passes true here and to SetScoreInfo, player2 passes false.
			player1.LoadRoomsAligned(_rooms, true);
		}
	}
	
	/// <summary>
	/// Sets the player2 info.
	/// </summary>
	/// <param name="_name">Name.</param>
	/// <param name="_fbId">Facebook Identifier.</param>
	/// <param name="_pictureUrl">Picture URL.</param>
	public void	SetPlayer2Info(string _name, string _fbId, string _pictureUrl = null)
	{
		if (player2 != null)
		{
			player2.SetPlayerInfo(_name, _fbId, _pictureUrl);
		}
	}
	
	/// <summary>
	/// Sets the player2 ship info.
	/// </summary>
	/// <param name="_ship">Ship.</param>
	public void SetPlayer2ShipInfo(ShipData _ship, System.Collections.Generic.List<RoomData> _rooms)
	{
		if (player2 != null)
		{
			player2.SetShipInfo(_ship);
			player2.LoadRoomsAligned(_rooms, false);
		}
	}

	/// <summary>
	/// Sets the player2 rank.
	/// </summary>
	/// <param name="_rank">Rank.</param>
	public void SetPlayer2Rank(long _rank, bool promoted, bool demoted)
	{}

	/// <summary>
	/// Sets the player2 score.
	/// </summary>
	/// <param name="_score">Score.</param>
	public void	SetPlayer2Score(long _score, int _scoreDiff)
	{
		if (player2 != null)
		{
			player2.SetScoreInfo(_score, _scoreDiff, false);
		}
	}
	
	/// <summary>
	/// Setups the victory.
	/// </summary>
	public void	SetupVictory(EReason _reason, string _bonusRawTransaction = null, long _factionScore = 0L, string _factionSku = null)
	{	
		isVictory = true;
		
		// update title
		if (title != null)
		{
			title.Tid = "TID_BATTLE_SUMMARY_VICTORY_TITLE";
		}
		
		// On victory the disconnect or retreat stamp goes on player2; on defeat it goes on
		// player1.
		SetupPlayerAccordingToReason(player2, _reason);
		
		if (string.IsNullOrEmpty(_bonusRawTransaction) == true)
		{
			_bonusRawTransaction = null;
		}
		
		// Stored before CommonSetup runs, because its centering and vs decisions depend on this
		// field.
		bonusRawTransaction = _bonusRawTransaction;
		if (bonusRawTransaction != null)
		{
			InstanceManager.ResourcesCatalog.SetReward(bonusRewardCurrency, bonusRewardAmount, bonusRawTransaction);
		}
		
		factionScoreToGive = _factionScore;
		factionSku = _factionSku;
		
		// When only faction score is granted, its widget is moved into the bonus reward slot so
		// there is no gap.
		if (factionScoreToGive > 0L)
		{
			if (factionScoreAmount != null)
			{
				factionScoreAmount.SetText(factionScoreToGive + string.Empty, true);
			}

			if (factionScoreCurrency != null)
			{
				InstanceManager.ResourcesCatalog.Factions_SetIcon(factionScoreCurrency, factionSku);
			}

			if (bonusRawTransaction == null)
			{
				factionScoreRoot.transform.localPosition = bonusRewardRoot.transform.localPosition;
			}
		}

		// set everyplay button position
		tapToContinue.transform.localPosition = everyplayButton.transform.localPosition;

		CommonSetup();
	}
	
	/// <summary>
	/// Setups the defeat.
	/// </summary>
	public void	SetupDefeat(EReason _reason)
	{
		isVictory = false;
		
		// update title
		if (title != null)
		{
			title.Tid = "TID_BATTLE_SUMMARY_DEFEAT_TITLE";
		}

		SetupPlayerAccordingToReason(player1, _reason);
		
		// Defeat clears both rewards, so NeedsToShowRewards is false for the rest of the popup's
		// life.
		bonusRawTransaction = null;
		
		factionScoreToGive = 0;

		if (popupBackground != null)
		{
			popupBackground.height = 485;
		}
		
		// With the share button hidden on defeat, tapToContinue takes its place.
		if (!NeedsToShowEveryPlay())
		{
			// reset tap to continue position
			tapToContinue.transform.localPosition = everyplayButton.transform.localPosition;
		}

		CommonSetup();
	}
	
	/// <summary>
	/// Basic setup ofr deafeat and victory.
	/// </summary>
	private void	CommonSetup()
	{
		// set position of center root
		if (centerRoot != null)
		{
			Vector3	pos = centerRoot.localPosition;
			// With no rewards the center moves down 90. With exactly one of bonus or faction score
			// it moves down 35. With both it stays put. The else branch is reached only when at
			// least one reward exists.
			if (bonusRawTransaction == null && factionScoreToGive == 0)
			{
				pos.y -= 90f;
			}
			else if (NeedsToShowRewards() == true)
			{
				if (bonusRawTransaction == null	||
					factionScoreToGive == 0)
				{
					pos.y -= 35f;
				}
			}
			centerRoot.localPosition = pos;
		}

		// set vs widgets tween factors to 0
		if (!NeedsToOpenVS())
		{
			// Holding the vs tweens at factor 0 and disabled keeps them at their start pose,
			// because the vs opening is skipped in this case.
			if (vsLeft != null)
			{
				UITweener tween = vsLeft.GetComponent<UITweener>();
				if (tween != null)
				{
					tween.tweenFactor = 0;
					tween.enabled = false;
				}
			}

			if (vsRight != null)
			{
				UITweener tween = vsRight.GetComponent<UITweener>();
				if (tween != null)
				{
					tween.tweenFactor = 0;
					tween.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Setups the player component in regards to the reason.
	/// </summary>
	/// <param name="_player">Player component.</param>
	/// <param name="_reason">Reason.</param>
	private void SetupPlayerAccordingToReason(PlayerInfoViewInBattleResults _player, EReason _reason)
	{
		// KO has no case, so it adds no stamp.
		switch (_reason)
		{
		case EReason.Disconnected:
			_player.ShowStampDisconnected();
			break;
		case EReason.Retreat:
			_player.ShowStampRetreated();
			break;
		}
	}
	
	//--------------------------------------------------------------------------------------------------------------------//	
	// GETTERS / SETTERS																								  //
	//--------------------------------------------------------------------------------------------------------------------//
	/// <summary>
	/// Gets a value indicating whether this instance is victory.
	/// </summary>
	/// <value><c>true</c> if this instance is victory; otherwise, <c>false</c>.</value>
	public bool	IsVictory {
		get {return isVictory;}
	}
	
	//--------------------------------------------------------------------------------------------------------------------//	
	// EVENTS																											  //
	//--------------------------------------------------------------------------------------------------------------------//
	/// <summary>
	/// Raises the tap event.
	/// </summary>
	public	void	OnTap()
	{
		switch (state)
		{
			case EState.Showing:
				// This stops ShowingRoutine and any player routines it started on this popup,
				// leaving widgets wherever they were.
				if (playingShowingAnimation)
				{
					StopAllCoroutines();
				}

				if (vsCircleRotation != null)
				{
					vsCircleRotation.enabled = false;
					// Snaps the circle to its final rotation so skipping looks the same as
					// finishing.
					vsCircleRotation.transform.localRotation = Quaternion.Euler(vsCircleRotation.to);
				}

				// Jumps the vs tweens to their end pose, or, when vs is not opened, shows the
				// circle's parent as the routine would have.
				if (NeedsToOpenVS())
				{
					if (vsLeft != null)
					{
						vsLeft.tweenFactor = 1;
					}
					
					if (vsRight != null)
					{
						vsRight.tweenFactor = 1;
					}
				}
				else if (vsCircle != null)
				{
					NGUITools.SetActiveSelf(vsCircle.transform.parent.gameObject, true);
				}

				SetState(EState.Ready);
			break;
		case EState.Ready:
			if (!string.IsNullOrEmpty(sfx))
			{	
				InstanceManager.AudioManager.PlayClip(sfx, 1f);
			}
			
			// The bonus animation runs only with a bonus transaction; faction score alone goes
			// straight to End.
			if (bonusRawTransaction != null)
			{
				SetState(EState.PlayingBonusAnimation);
			}
			else
			{
				SetState(EState.End);
			}
			break;
		}
	}
	
	/// <summary>
	/// Open this instance.
	/// </summary>
	public override void Open()
	{
		base.Open();
		
		SetState(EState.Opening);
	}
	
	/// <summary>
	/// Raises the open animation done event.
	/// </summary>
	protected override void OnOpenAnimationDone()
	{
		base.OnOpenAnimationDone();

		SetState(EState.Showing);
	}

	/// <summary>
	/// Reveals the results in a fixed order, waiting for each step: header and title, each player's
	/// ship data, the vs opening with player1's score, the reward widgets, and then tap-to-continue
	/// before setting Ready.
	/// </summary>
	private IEnumerator	ShowingRoutine()
	{
		// wait one frame to init
		yield return new WaitForSeconds(0.1f);

		StartHeader();

		if (title != null)
		{
			bool	_isDone = false;
			
			NGUITools.SetActiveSelf(title.gameObject, true);

			Vector3 _originalScale = title.transform.localScale;

			// The title starts at 7 times scale (2 × 3.5) and shrinks back to its original scale
			// over 0.5 seconds; the loop waits for the finish callback.
			title.transform.localScale = Vector3.one * SCALE_INIT * 3.5f;

			TweenScale ts = TweenScale.Begin(title.gameObject, 0.5f, _originalScale);
			ts.AddOnFinished(delegate {_isDone = true;});

			while (!_isDone)
			{
				yield return null;
			}
		}

		// wait one frame to init
		yield return new WaitForSeconds(0.1f);

		if (player1 != null)
		{
			// Each player's ship reveal finishes before the next one starts.
			yield return StartCoroutine(player1.ShowingShipDataRoutine(false));
		}

		if (player2 != null)
		{
			yield return StartCoroutine(player2.ShowingShipDataRoutine(false));
		}

		// vs anim
		if (NeedsToOpenVS())
		{
			if (vsRoot != null)
			{
				NGUITools.SetActiveSelf(vsRoot, true);

				if (vsLabel != null)
				{
					float	_time = DEFAULT_ANIM_DURATION;

					vsLabel.transform.localScale = Vector3.one * SCALE_INIT * 3.5f;
					vsCircle.transform.localScale = Vector3.one * SCALE_INIT * 3.5f;

					TweenScale ts = TweenScale.Begin(vsLabel, _time, Vector3.one * 1.5f);

					// The circle starts rotating only after the vs label finishes scaling.
					ts.AddOnFinished(StartRotating);

					TweenScale.Begin(vsCircle, _time, Vector3.one);
				}

				// wait to show the score
				float	_timeToWait = 0.1f;
				if (vsRight != null)
				{
					// Waits as long as the right vs tween lasts before the score shows; 0.1
					// seconds if it is absent.
					_timeToWait = vsRight.duration;
				}

				yield return new WaitForSeconds(_timeToWait);
			}

			if (player1 != null)
			{
				// Player1's score animation plays only in the vs branch.
				yield return StartCoroutine(player1.ShowingScoreRoutine());
			}
		}
		else if (vsCircle != null)
		{
			// set circle visible not for the first time
			NGUITools.SetActiveSelf(vsCircle.transform.parent.gameObject, true);
		}
	
		// bonus earned
		if (NeedsToShowRewards())
		{
			if (bonusRoot != null)
			{
				if (bonusTitle != null)
				{
					// Every child is hidden before bonusRoot turns on, so each can then appear in
					// turn.
					NGUITools.SetActiveSelf(bonusTitle, false);
				}
				
				if (bonusRewardRoot != null)
				{
					NGUITools.SetActiveSelf(bonusRewardRoot, false);
				}

				if (bonusButton != null)
				{
					NGUITools.SetActiveSelf(bonusButton.gameObject, false);
				}
				
				if (bonusBackground != null)
				{
					NGUITools.SetActiveSelf(bonusBackground.gameObject, false);
				}
				
				if (factionScoreRoot != null)
				{
					NGUITools.SetActiveSelf(factionScoreRoot, false);
				}

				NGUITools.SetActiveSelf(bonusRoot, true);
			}

			// show the interior
			yield return new WaitForSeconds(TWEEN_DURATION);

			// show the background
			if (bonusBackground != null)
			{
				SetTween(bonusBackground.gameObject);

				NGUITools.SetActiveSelf(bonusBackground.gameObject, true);
			}
			yield return new WaitForSeconds(TWEEN_DURATION);

			// show the title
			if (bonusTitle != null)
			{
				SetTween(bonusTitle);

				NGUITools.SetActiveSelf(bonusTitle, true);
			}
			yield return new WaitForSeconds(TWEEN_DURATION);
			
			// show the reward
			if (bonusRewardRoot != null
				&& bonusRawTransaction != null)
			{
				NGUITools.SetActiveSelf(bonusRewardRoot, true);
				// Centering runs after activation so the layout is computed on active widgets.
				CenterWidgets cw = bonusRewardRoot.GetComponent<CenterWidgets>();
				if(cw != null) cw.DoCenterWidgets();
				SetTween(bonusRewardRoot);
			}
			yield return new WaitForSeconds(TWEEN_DURATION);

			if (factionScoreRoot != null
				&& factionScoreToGive > 0)
			{
				SetTween(factionScoreRoot);

				NGUITools.SetActiveSelf(factionScoreRoot, true);
				CenterWidgets cw = factionScoreRoot.GetComponent<CenterWidgets>();
				if(cw != null) cw.DoCenterWidgets();
			}

			yield return new WaitForSeconds(TWEEN_DURATION);
		}

		// set tap to reward visible
		if (tapToContinue != null)
		{
			NGUITools.SetActiveSelf(tapToContinue, true);
			// The share button is only offered after a defeat.
			if (!isVictory)
			{
				NGUITools.SetActiveSelf(everyplayButton, NeedsToShowEveryPlay());
			}
		}

		// The routine reaches Ready itself, so SetState(Ready) can run twice if a tap skipped
		// ahead first; StartHeader's guard keeps the header from replaying.
		SetState(EState.Ready);

		// wait one frame to init
		yield return null;
	}
	
	/// <summary>
	/// Starts the rotating.
	/// </summary>
	private void StartRotating ()
	{
		if (vsCircleRotation != null)
		{
			vsCircleRotation.enabled = true;
		}
	}
	
	/// <summary>
	/// Loads the header prefab.
	/// </summary>
	private IEnumerator LoadHeaderPrefab()
	{
		// The prefab name depends on isVictory at the moment the coroutine starts.
		string _name = (isVictory == true) ? "victory_header" : "defeat_header";
		string _prefabName = "Prefabs/victory_defeat_headers/" + _name;

		ResourceRequest request = Resources.LoadAsync(_prefabName);
		
		yield return request;
			
		GameObject _go = Instantiate(request.asset) as GameObject;
		if (_go != null)
		{
			if (root != null)
			{
				_go.transform.parent = root.transform;
			}
			
			_go.transform.localPosition = new Vector3(0, 178, 0);
			_go.transform.localScale = new Vector3(70, 70, 1);
			
			// HACK: Setear capa a mano por que el sistema no las marca en runtime
			NGUITools.SetChildLayer(_go.transform, LayerMask.NameToLayer("Over2D"), false);
			
			headerAnimator = _go.GetComponentInChildren<Animator>();
			
			// Kept inactive until StartHeader shows it and triggers PlayEnter.
			_go.SetActive(false);
		}
		
		yield return null;
	}

	/// <summary>
	/// Starts the header.
	/// </summary>
	private void StartHeader()
	{
		if (headerAnimator != null && headerStarted == false)
		{
			headerStarted = true;

			headerAnimator.gameObject.SetActive(true);
			
			headerAnimator.SetBool("PlayEnter", true);
			
			if (headerSound != null)
			{
				InstanceManager.AudioManager.PlayClip(headerSound);
			}
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		bool	_finishTime = false;
		// Once the countdown crosses zero it is reset to -1, so _finishTime is true for just one
		// frame.
		if (time > 0)
		{
			time -= Time.deltaTime;

			if (time <= 0)
			{
				time = -1;
				_finishTime = true;
			}
		}

		switch (state)
		{
		case EState.Showing:
			// Showing waits here each frame until the header prefab has loaded.
			if (headerAnimator != null && playingShowingAnimation == false)
			{
				playingShowingAnimation = true;

				StartCoroutine(ShowingRoutine());
			}
			break;
		case EState.PlayingBonusAnimation:
			// Only the bonus state reacts to the countdown finishing.
			if (_finishTime)
			{
				SetState(EState.End);
			}
			break;
		}
	}
	
	/// <summary>
	/// Sets the visible.
	/// </summary>
	/// <param name="_value">If set to <c>true</c> value.</param>
	private	void	SetVisible(bool _value)
	{
		if (title != null)
		{
			NGUITools.SetActiveSelf(title.gameObject, _value);
		}
		
		if (player1 != null)
		{
			player1.SetPlayerComponentsVisible(_value);
		}
		
		if (player2 != null)
		{
			player2.SetPlayerComponentsVisible(_value);
		}
		
		if (vsRoot != null)
		{
			NGUITools.SetActiveSelf(vsRoot, _value);
		}

		bool	_bonusEnabled = _value;
		bool	_tapToNextEnabled = _value;

		// When showing, the bonus area stays hidden if no reward exists; when hiding, everything
		// is off anyway.
		if (_value && NeedsToShowRewards() == false)
		{
			_bonusEnabled = false;
		}
		
		if (tapToContinue != null)
		{
			NGUITools.SetActiveSelf(tapToContinue, _tapToNextEnabled);
		}
		
		if (bonusRoot != null)
		{
			NGUITools.SetActiveSelf(bonusRoot, _bonusEnabled);
		}
		
		if (bonusRewardRoot != null)
		{
			// These follow the reward data regardless of _value; their parent bonusRoot controls
			// whether they are actually seen.
			NGUITools.SetActiveSelf(bonusRewardRoot, (bonusRawTransaction != null));
		}
		
		if (factionScoreRoot != null)
		{
			NGUITools.SetActiveSelf(factionScoreRoot, (factionScoreToGive > 0));
		}
		
		if (everyplayButton != null)
		{
			NGUITools.SetActiveSelf(everyplayButton, (NeedsToShowEveryPlay() && _value && !isVictory));
		}
	}
	
	/// <summary>
	/// Needs to the open vs.
	/// </summary>
	/// <returns><c>true</c>, if to open vs was needed, <c>false</c> otherwise.</returns>
	private	bool	NeedsToOpenVS()
	{
		// Vs is opened when there are rewards, or else when player1 has a score change to animate.
		bool	_needsVs = NeedsToShowRewards();
		if (!_needsVs)
		{
			_needsVs = player1.HasScoreToAnim();
		}
		return _needsVs;
	}
	
	/// <summary>
	/// Needs to the show bonus.
	/// </summary>
	/// <returns><c>true</c>, if to show bonus was needed, <c>false</c> otherwise.</returns>
	private	bool	NeedsToShowRewards()
	{
		return (bonusRawTransaction != null || factionScoreToGive > 0);
	}
	
	/// <summary>
	/// Needses to show everyplay button
	/// </summary>
	/// <returns><c>true</c>,if to show everyplay button, is needed, <c>false</c> otherwise.</returns>
	private bool NeedsToShowEveryPlay()
	{
		// Needs both recording enabled and share-in-battle allowed by config.
		return RecordingManager.Instance.IsRecordingEnabled && InstanceManager.Config.UseShareInBattle();
	}
	
	/// <summary>
	/// Sets the tween.
	/// </summary>
	/// <param name="widget">Widget.</param>
	private TweenAlpha SetTween(GameObject widget)
	{
		widget.SetActive(true);

		Vector3 originalScale = widget.transform.localScale;
		// The widget grows to double scale and fades from 0, then both tween back over
		// TWEEN_DURATION. For example, a scale of 1 goes to 2 and returns to 1 in 0.3 seconds.
		widget.transform.localScale *= 2;
		
		UIWidget w = widget.GetComponent<UIWidget>();
		if(w != null){
			w.alpha	= 0;
		}
		
		TweenScale.Begin(widget, TWEEN_DURATION, originalScale);
		TweenAlpha ta = TweenAlpha.Begin(widget, TWEEN_DURATION, 1f);
		
		return ta;
	}
	
	/// <summary>
	/// Raises the replay event.
	/// </summary>
	public void OnReplay()
	{
		// Plays back the last recording made by RecordingManager.
		RecordingManager.Instance.PlayLastRecording();
	}
}
