/*
 * Accumulates the metrics of one play session (currency earned, battles fought, elapsed time,
 * store navigation) and copies a few of them into a string map for reporting. ReInit restarts the
 * session clock and zeroes the currency, time and battle-start values, but it leaves the daily
 * battle counts, the retries, gender/age and the store fields as they are. Store state works in
 * open/close pairs: PrimaryStoreOpened resets the page, scroll and outcome fields only on the
 * first open, and PrimaryStoreClosed clears the open flag again.
 */
using System;
using System.Collections.Generic;

namespace Metrics.Parameters
{
	public enum Param
	{
		Hp_Percentage,
		Ship_Config,
		Ship_Repaired,
		Special_Used,
		Speed_up
	}

	public enum StorePrePath
	{
		none,
		plusButton,
		necButton,
		lackOfResources,
		captainsLog
	}

	public enum StoreOutcome
	{
		none,
		success,
		fail
	}

	public class SessionParameters
	{
		public bool mPrimaryStoreIsNowOpened;
		public bool mSecondaryStoreIsNowOpened;
		public long mBattleStartAt;

		public long sessionStartAt;
		public long sessionPC;
		public long sessionSC;
		public int dailyBattlesPvE;
		public int dailyBattlesPvP;
		public int mainMissionRetries;
		public string genderAndAge = string.Empty;
		public float sessionTime;
		public StorePrePath storePrePath = StorePrePath.none;
		public StoreOutcome storeOutcome = StoreOutcome.none;
		public int storePageVisited;
		public bool storeScrollDone;

		public SessionParameters()
		{
			ReInit();
		}

		public void ReInit()
		{
			// Unix epoch milliseconds in UTC, so the "sessionMs" value in AddTo is wall-clock time
			// since this point and does not depend on the sessionTime sum.
			sessionStartAt = getCurrentTimeMillis();
			sessionPC = 0;
			sessionSC = 0;
			sessionTime = 0;
			mBattleStartAt = 0;
		}

		public long getCurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		public void SetCurrentDeltaTime(float _deltaTime)
		{
			sessionTime += _deltaTime;
		}

		public void AddCurrency(long _pc, long _sc)
		{
			sessionPC += _pc;
			sessionSC += _sc;
		}

		public void SetGenderAndAge(string _value)
		{
			genderAndAge = _value;
		}

		public void DailyBattles_inc(bool _pvp)
		{
			if (_pvp)
			{
				dailyBattlesPvP++;
			}
			else
			{
				dailyBattlesPvE++;
			}
		}

		public void BattleFinished(bool _pvp, bool _victory)
		{
			// Only PvE defeats count as main-mission retries. A PvP loss or any victory leaves the
			// counter unchanged.
			if (!_victory && !_pvp)
			{
				mainMissionRetries++;
			}
		}

		public void MainMissionRetriesReset()
		{
			mainMissionRetries = 0;
		}

		public void SetStorePrePath(StorePrePath _path)
		{
			storePrePath = _path;
		}

		public void SetStoreOutCome(StoreOutcome _outcome)
		{
			storeOutcome = _outcome;
		}

		public bool PrimaryStoreOpened()
		{
			// A repeated open returns false and resets nothing, so the reset below runs once per
			// open/close cycle.
			if (mPrimaryStoreIsNowOpened)
			{
				return false;
			}
			mPrimaryStoreIsNowOpened = true;
			storePageVisited = 0;
			storeScrollDone = false;
			storeOutcome = StoreOutcome.none;
			return true;
		}

		public void SetStorePageVisited(int _page)
		{
			// Keeps the deepest page reached. Visiting page 3 and then page 1 leaves 3.
			storePageVisited = Math.Max(storePageVisited, _page);
		}

		public void PrimaryStore_scrollDone()
		{
			storeScrollDone = true;
		}

		public void SecondaryStoreOpened()
		{
			mSecondaryStoreIsNowOpened = true;
		}

		public void SecondaryStoreClosed()
		{
			mSecondaryStoreIsNowOpened = false;
		}

		public void PrimaryStoreClosed()
		{
			mPrimaryStoreIsNowOpened = false;
			storePrePath = StorePrePath.none;
		}

		public void AddTo(Dictionary<string, string> _map)
		{
			// The value is elapsed milliseconds, so a start at 1000 and a call at 61000 store
			// "60000". Existing keys in the map are overwritten.
			_map["sessionMs"] = (getCurrentTimeMillis() - sessionStartAt).ToString();
			_map["battlesPvE"] = dailyBattlesPvE.ToString();
			_map["battlesPvP"] = dailyBattlesPvP.ToString();
			// The key is left out while genderAndAge is still the initial empty string.
			if (genderAndAge.Length > 0)
			{
				_map["genderAge"] = genderAndAge;
			}
		}
	}
}
