/*
 * Keeps a registry of Mission objects that are indexed both by an id this class assigns and by
 * their difficulty. RegisterMission creates both maps on first use, stamps each new mission with
 * the next sequential id, and appends it to its difficulty list. UnregisterMission removes the
 * mission from both maps, and the getters read from them. Clear resets the id counter, so ids
 * restart at 0 after each Clear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MissionManager
{
    private Dictionary<long, Mission> missionsById;
    private Dictionary<Mission.EDifficulty, List<Mission>> missionsByDifficulty;
    /// <summary>
    /// Holds the last id handed out; starting at -1 makes the first registered mission get id 0.
    /// </summary>
    private long latestId = -1;

    public MissionManager()
    {

    }

    /// <summary>
    /// Empties the id map but keeps the dictionary, and drops the difficulty map entirely, which
    /// RegisterMission later recreates. With _returnMissions false, the missions are simply
    /// forgotten without being passed to Mission.ReturnMission.
    /// </summary>
    public void Clear(bool _returnMissions)
    {
        latestId = -1;

        if (missionsById != null)
        {
            if (_returnMissions)
            {
                foreach(KeyValuePair<long, Mission> item in missionsById)
                {
                    Mission mission = item.Value;
                    Mission.ReturnMission(mission);
                }
            }

            missionsById.Clear();
        }

        if (missionsByDifficulty != null)
        {
            missionsByDifficulty = null;
        }
    }

    public void RegisterMission(Mission _mission)
    {
        if (_mission != null)
        {

            if (missionsById == null)
            {
                missionsById = new Dictionary<long, Mission>();
            }

            // ContainsValue scans every registered mission, so the duplicate check costs time in
            // proportion to the registry size.
            if (missionsById.ContainsValue(_mission))
            {
                Debug.LogError ("Mission has already been registered.");
                return;
            }

            // Ids keep increasing across unregistrations and are only reset by Clear; registering
            // three missions after a Clear gives them ids 0, 1 and 2.
            latestId++;
            _mission.Id = latestId;

            missionsById.Add(_mission.Id, _mission);

            if (missionsByDifficulty == null)
            {
                missionsByDifficulty = new Dictionary<Mission.EDifficulty, List<Mission>>();
            }

            Mission.EDifficulty difficulty = _mission.Difficulty;                
            if (!missionsByDifficulty.ContainsKey(difficulty))
            {
                missionsByDifficulty.Add(difficulty, new List<Mission>());
            }
            
            List<Mission> missions = missionsByDifficulty[difficulty];
            missions.Add(_mission);
        }
    }

    public void UnregisterMission(Mission _mission)
    {
        if (missionsById == null)
        {
            Debug.LogWarning("Assert: You're trying to remove a mission but no missions have been registered yet.");
            return;
        }

        if (_mission == null)
        {
            Debug.LogWarning("Assert: You're trying to unregister a null mission.");
            return;
        }

        // The lookup uses the Id stored on the mission itself, so a mission that was never
        // registered here is matched only by that number.
        long _id = _mission.Id;
        if (missionsById.ContainsKey(_id))
        {
            missionsById.Remove(_id);

            if (missionsByDifficulty != null)
            {
                Mission.EDifficulty difficulty = _mission.Difficulty;
                if (!missionsByDifficulty.ContainsKey(difficulty))
                {
                    Debug.LogWarning("Assert: No missions with difficulty " + difficulty + " have been registered yet.");
                    return;
                }

                List<Mission> missions = missionsByDifficulty[difficulty];
                if (missions.Contains(_mission))
                {
                    missions.Remove(_mission);
                }
                else
                {
                    Debug.LogWarning("Assert: Mission with id " + _id + " hasn't been registered for difficulty " + difficulty);
                }
            }
        }
        else
        {
            Debug.LogWarning("Assert: Mission with id " + _mission.Id + " hasn't been registered.");
        }
    }

    public Mission GetMissionById(long _id)
    {
        Mission mission = null;
        if (missionsById != null)
        {
            if (missionsById.ContainsKey(_id))
            {
                mission = missionsById[_id];
            }
        }

        return mission;
    }

    /// <summary>
    /// Returns a new list, so callers may change it freely; it is null if nothing was ever
    /// registered, and empty after a Clear.
    /// </summary>
    public List<Mission> GetMissions()
    {
        List<Mission> missions = null;

        if (missionsById != null)
        {
            missions = new List<Mission>();
            foreach(KeyValuePair<long, Mission> item in missionsById)
            {
                missions.Add(item.Value);
            }
        }

        return missions;
    }

    /// <summary>
    /// Returns the internal list itself, not a copy, so changing it alters the index. The result is
    /// null after a Clear or when no mission of that difficulty was registered.
    /// </summary>
    public List<Mission> GetMissionsByDifficulty(Mission.EDifficulty _difficulty)
    {
        List<Mission> missions = null;

        if (missionsByDifficulty != null)
        {
            if (missionsByDifficulty.ContainsKey(_difficulty))
            {
                missions = missionsByDifficulty[_difficulty];
            }
        }

        return missions;
    }
}
