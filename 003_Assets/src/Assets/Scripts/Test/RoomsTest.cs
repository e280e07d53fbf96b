using UnityEngine;
using System.Collections.Generic;
/**
 * Test all posible combinations in the ship
 */ 
public class RoomsTest : MonoBehaviour {
    // Test room
    public GameObject room;
    // SKU for the test roomdefinition
    public string sku;
    // Target for test the room against
    public GameObject target;
    // Auxiliary component
    RoomView rv;

    /// <summary>
    /// room must carry a RoomView. Its model is built from sku before any key is handled.
    /// </summary>
    void Awake() {
        // Emulates behaviour in Awake
        rv = room.GetComponent<RoomView>();
        // Data use in the dependency chain
        RoomData roomData = new RoomData();
        // Load data into the room
        roomData.LoadSkuData(sku);
        // Create data-bounded model
        rv.model = new RoomModel(roomData);
    }

    void Update() {
        if (InstanceManager.Config.UseKeyboard()) {
            // All Direction Attack
            if (Input.GetKeyDown(KeyCode.A)) {
                // Target game objects
                List<GameObject> targets = new List<GameObject>();
                // Related drone which produced the attacco, is never used, but must be sent as destination in the flow.
                List<DroneView> drones = new List<DroneView>();
                // Five copies of the same target, each paired by index with a null drone, so both
                // lists keep the same count.
                for (int i = 0; i < 5; i++) {
                     targets.Add(target);
                     drones.Add(null);
                }
            } else if (Input.GetKeyDown(KeyCode.B)) {
            }
        }
    }
}
