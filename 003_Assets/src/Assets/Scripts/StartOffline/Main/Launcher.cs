/*
 * Draws an immediate-mode menu with a "LAUNCH!" button and a "New user" toggle. Pressing the
 * button disables this component and loads the scene named "LoadingScene". The toggle's state is
 * stored only in the toggle field.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Launcher : MonoBehaviour
{
    /*****************************************************************************************************************/
    // private

    // other
    bool toggle = false;

    /*****************************************************************************************************************/
    /********* METHODS ***********************************************************************************************/

    void OnGUI(){
        // Returns early once a launch has disabled the component, so no further buttons are drawn
        // or clicked while the scene loads.
        if (!this.enabled)
            return;

        // set GUI size
        GUI.skin.button.fontSize = 16;
        GUI.skin.toggle.fontSize = 16;

        // create play btn
        if (GUI.Button(new Rect(40*2, 40*2, 200, 32), "LAUNCH!"))
        {
            // Disabling the component before LoadScene keeps a repeated click from requesting a
            // second load.
            this.enabled = false;
            UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
        }

        // GUI.Toggle returns the new state each frame, so the field must be written back for the
        // checkbox to stay ticked.
        toggle = GUI.Toggle(new Rect(40*2, 90*2, 200, 100), toggle, " New user");
    }
}
