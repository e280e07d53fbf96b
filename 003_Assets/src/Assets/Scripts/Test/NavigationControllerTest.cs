using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/**
 * Test the NavigationController
 */
public class NavigationControllerTest : MonoBehaviour {
    /**
     * Kind of encounter to test
     */ 
    public enum EventTest{
        BATTLE,
        WRECK,
        TRAP_WRECK
    };
    // Ship to be used as test
    public bool useTestShip;
    // NavigationController to be tested.
    public NavigationController controller;
    // SKUs of the enemy and the AI profiles.
    public string enemySku = "enm_dps_01_regular_01";
    public string aiSku = "ai_profile_smart_001";
    public string hazardSku = string.Empty;
    // Ship and distribution for the test ship. THe distribution is a string with format {room;unlocked;room;unlocked} and must obviously contain 9 items
    public string testShip = string.Empty;
    public List<string> testRooms = new List<string>();
    // Current internal state of the test
    int step = 0;
    // Delay before navigation starts
    public float timeToWaitBeforeEvent;
    // Type of even to test
    public EventTest eventTest;
    // Is the player the attacking one?
    public bool battleIsFront = true;

    void Awake() {
        if (useTestShip) {
            InstanceManager.MyUserData.softCurrency += 1; // Assures that the player will not have a tutorial eventually
            ShipData myShip = new ShipData();
            // Load random data from matching SKU if there are not enough rooms already. Other case distribution will be overwriten
            myShip.LoadDataFromSku(testShip, testRooms.Count <= 0);
            // Overwrite distribution if names were introduced
            if(testRooms.Count > 0) {
                // Joins the rooms with commas and no trailing comma, e.g. ["a","b","c"] gives
                // "a,b,c".
                string testDistribution = string.Empty;
                for(int i = 0; i < testRooms.Count; i++) {
                    if(i != testRooms.Count - 1) {
                        testDistribution = testDistribution + testRooms[i] + ",";
                    } else { 
                        testDistribution += testRooms[i];
                    }
                }
                // A rejected distribution is only logged. The ship is still installed as the
                // current ship.
                if(!myShip.LoadDistribution(testDistribution)) {
                    Debug.LogError("Wrong Distribution");
                }
            }
            InstanceManager.MyUserData.currentShip = myShip;
        }
    }

    IEnumerator Start() {
        // Navigate therefore runs no earlier than the next frame, after the Start calls of this
        // frame.
        yield return new WaitForSeconds(0f);
        Debug.Log("NAVIGATE");
        step = 0;
        // Subscribed before Navigate so a step completed during that call still reaches
        // onStepDone.
        controller.onStepDone += onStepDone;
        controller.Navigate(timeToWaitBeforeEvent);
    }

    /// <summary>
    /// The first callback runs the step 0 branch, because step is incremented only after the
    /// dispatch. Callbacks past the last case of a test do nothing.
    /// </summary>
    void onStepDone() {
        switch (eventTest) {
            case EventTest.BATTLE:
                BattleTest();
                break;
            case EventTest.WRECK:
                WreckTest();
                break;
            case EventTest.TRAP_WRECK:
                TrapWreckTest();
                break;
        }
        step++;
    }

    /**
     * Testing a regular battle without surrenders or wrecks.
     */ 
    void BattleTest() {
        switch (step) {
            case 0:
                controller.PrepareToEncounter(battleIsFront, enemySku, aiSku, 5f, false, hazardSku, false);
                break;
            case 1:
                controller.StartBattle(true, true, false, true, PvPFightManager.ETutorialType.None);
                break;
        }
    }

    /**
     * Testing a pure wreck.
     */ 
    void WreckTest() {
        switch (step) {
            case 0:
                controller.PrepareToWreck(10);
                break;
            case 1:
                controller.DismissWreck();
                break;
        }
    }

    /**
     * Testing a wreck followed by a battle
     */ 
    void TrapWreckTest() {
        switch (step) {
            case 0:
                controller.PrepareToWreck(10);
                break;
            case 1:
                // Here the enemy is never in front, and no hazard SKU is passed.
                controller.PrepareToEncounter(false, enemySku, aiSku, 5f, false, null, false);
                break;
            case 2:
                controller.StartBattle(true, true, false, true, PvPFightManager.ETutorialType.None);
                break;
        }
    }
}
