/*
 * Works as a holding scene that carries out the pending request stored in Session when it starts.
 * Awake puts up a still fade first, and then Start branches on the request's reason. A
 * custom-scene request lists the build scenes as clickable buttons. A merge request shows a popup
 * whose answers go to LoginManager and FlowManager. Any other reason lets the request perform
 * itself. Clicking a scene button hides the panel and loads that scene by the button's name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EmptyScene : MonoBehaviour
{
    public GameObject		scenesPanel;
    public GameObject		panelItemPrefab;
    public GameObject		panelGrid;

    void Awake()
    {
        // The fade is raised in Awake so that it is already showing before Start acts on the
        // request.
        UISceneController.Instance.ShowFadeStill();
    }

    void Start()
    {
        FlowManager.EEmptySceneData emptySceneData = Session.Instance.EmptySceneData;
        if (emptySceneData != null)
        {
            switch (emptySceneData.Reason)
            {
                case FlowManager.EEmptySceneReason.LoadCustomScene:
                    // Unlike the other two cases, this one leaves the request in Session.
                    StartLoadCustomScene();
                    break;
                case FlowManager.EEmptySceneReason.ShowMergePopup:
                    LoginManager.Instance.ShowMergePopup(onMergeConfirmYes, onMergeConfirmNo);
                    // The request is cleared as soon as the popup is shown, not when the player
                    // answers it.
                    Session.Instance.EmptySceneData = null;
                    break;
                default:
                    emptySceneData.Perform();
                    Session.Instance.EmptySceneData = null;
                    break;
            }
        }
    }

    public void onMergeConfirmNo()
    {
        InstanceManager.RequestNetwork.DebugAction("onMerge popup NO", null);
        LoginManager.Instance.onMergeConfirmNo();
        InstanceManager.FlowManager.NotifyMergeRejected();
    }

    public void onMergeConfirmYes()
    {
        InstanceManager.RequestNetwork.DebugAction("onMerge popup YES", null);
        LoginManager.Instance.onMergeConfirmYes();
        InstanceManager.FlowManager.GoToLoading();
    }

    #region LOAD OTHER SCENES

    private void StartLoadCustomScene()
    {
        if (scenesPanel != null)
        {
            NGUITools.SetActiveSelf(scenesPanel, true);

            //Iterate through all the other scenes in the project, allow to hop between them
            string[] scenes = BuildSettings.scenes;
            // The panel is still shown when the grid or the scene list is missing, but it stays
            // empty.
            if (panelGrid != null && scenes != null)
            {
                for (int i = 0, count = scenes.Length; i < count; i++)
                {
                    string sceneName = null;
                    string[] parts = scenes[i].Split('/');
                    // A path such as Assets/Scenes/Menu.unity becomes Menu.unity and then Menu. An
                    // entry with no slash leaves sceneName null and adds no button.
                    if (parts != null && parts.Length > 1)
                    {
                        sceneName = parts[parts.Length - 1];
                        parts = sceneName.Split('.');
                        sceneName = parts[0];
                    }
                    if (!string.IsNullOrEmpty(sceneName))
                    {
                        GameObject newItem = NGUITools.AddChild(panelGrid, panelItemPrefab);
                        NGUITools.SetActiveSelf(newItem, true);
                        ItemInGroup itemInGroup = newItem.GetComponent<ItemInGroup>();
                        if (itemInGroup != null)
                        {
                            itemInGroup.SetOnItemClicked(OnSceneClicked, true);
                        }
                        UILabel label = newItem.transform.GetComponentInChildren<UILabel>();
                        if (label != null)
                        {
                            label.text = sceneName;
                        }
                        // The object name is what OnSceneClicked reads to pick the scene to load.
                        newItem.name = sceneName;
                        Vector3 position = Vector3.zero;
                        // Items are spaced 150 units apart by their index in the list, so a
                        // skipped entry leaves a gap.
                        position.x = i * 150;
                        newItem.transform.localPosition = position;
                    }
                } //for
            } //if null scenes
        }
    }

    private void OnSceneClicked(GameObject _value)
    {
        if (_value != null)
        {
            NGUITools.SetActiveSelf(scenesPanel, false);
            string name = _value.name;
            Debug.Log(name + " clicked");

            //load scene
            bool async = false;
            if (async && InstanceManager.Config.IsUnityProEnabled())
            {
                Session.Instance.loadingLevel = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(name);
            }
            else
            {
                // Loads the scene whose name was stored on the clicked item.
                UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            }
        }
    }
    #endregion
}
