/*
 * Supplies the list of side missions offered in the tavern and caches it until it is explicitly
 * cleared. The first request takes the flow manager's list if it has one. Otherwise it asks the
 * user's mission data for candidates chosen by per-difficulty counts, and later requests return
 * the cached list. Clearing drops both the cache here and the candidates stored in the mission
 * data.
 */
using UnityEngine;
using System.Collections.Generic;

//---------------------------------------------------------------------
// TavernController
//---------------------------------------------------------------------
// Keeps the candidate side missions offered in the tavern.
//---------------------------------------------------------------------
public class TavernController {

	/// <summary>
	/// Resolved on every access, so it follows whichever user data object InstanceManager currently
	/// holds.
	/// </summary>
	private MissionData MissionData
	{
		get { return InstanceManager.MyUserData.missionData; }
	}

	/// <summary>
	/// Null means not yet computed; a null result from both sources leaves it null, so the next
	/// call tries again.
	/// </summary>
	private List<Mission> candidateSideMissions;

	//-----------------------------------------------
	// Clear Candidate Side Missions
	//-----------------------------------------------
	public void ClearCandidateSideMissions()
	{
		MissionData.ClearCandidateSideMissions();
		// Resetting to null forces the next GetCandidateSideMissions call to rebuild the list.
		candidateSideMissions = null;
	}

	//-----------------------------------------------
	// Get Candidate Side Missions
	//-----------------------------------------------
	public List<Mission> GetCandidateSideMissions(string _nodeSku, bool _onlyAccumMissions, bool _checkConstraints)
	{
        // The arguments matter only while the cache is empty; once it is filled, every call
        // returns the same list whatever is passed.
        if (candidateSideMissions == null)
        {
            candidateSideMissions = InstanceManager.FlowManager.GetCandidateMissionsInTavern();

            if (candidateSideMissions == null)
            {
                MissionData missionData = MissionData;

                int easyCandidatesMissions = missionData.GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty.Easy);
                int midCandidatesMissions = missionData.GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty.Mid);
                int hardCandidatesMissions = missionData.GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty.Hard);

                // Without constraint checks, the stored counts are replaced by one mission per
                // difficulty.
                if (!_checkConstraints)
                {
                    easyCandidatesMissions = 1;
                    midCandidatesMissions = 1;
                    hardCandidatesMissions = 1;
                }

                MissionManager missionManager =
                    missionData.GetCandidateSideMissionsByDifficulties(easyCandidatesMissions,
                                                                                     midCandidatesMissions,
                                                                                     hardCandidatesMissions,
                                                                                     _onlyAccumMissions,
                                                                                     _checkConstraints,
                                                                                     null);
                if (missionManager != null)
                {
                    candidateSideMissions = missionManager.GetMissions();
                }
            }
        }

        return candidateSideMissions;
	}

}
