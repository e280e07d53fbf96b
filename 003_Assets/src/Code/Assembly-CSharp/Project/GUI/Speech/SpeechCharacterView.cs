/*
 * Fills a speech character slot. Setup writes the name label and resets any typewriter on it. When
 * a prefab name is given and differs from prefabName, Setup destroys the previous instance and
 * loads the prefab through the asset loader. It then adds a copy under pictureParent, renormalizes
 * widget depths, and applies a skin through MrPotato if one is named. Subclasses call
 * SetNameLabelActive to show or hide the name.
 */
using UnityEngine;

public class SpeechCharacterView : MonoBehaviour
{
    #region Members declaration
    public GameObject pictureParent;
    public UITexture picture;
    public UILabel nameLabel;
    string prefabName;
    /// <summary>
    /// The instance under pictureParent. It is destroyed before a replacement is created.
    /// </summary>
    GameObject prefabGO;
    #endregion

    #region Engine calls

    /// <summary>
    /// The cast yields null when the loaded asset is not a GameObject, and Setup then logs an
    /// error.
    /// </summary>
    GameObject SkuToPrefab(string _sku)
    {
        GameObject prefabGO = InstanceManager.AssetLoader.Load(_sku)  as GameObject;
        return prefabGO;
    }

    void OnDestroy()
    {
        prefabGO = null;
    }

    #endregion

    public void Setup(SSString _name, string _prefabName, string _skinName)
    {
        SetNameLabel(_name);
        if (_prefabName == null)
        {
            Debug.LogError("No character defined for sku " + _prefabName);
        }

        if (pictureParent != null)
        {
            // A null prefab name leaves the current instance in place after the error above.
            if (_prefabName != null &&
                prefabName != _prefabName)
            {
                if (prefabGO != null)
                {
                    Destroy(prefabGO);
                    prefabGO = null;
                }

                GameObject targetPrefab = SkuToPrefab(_prefabName);
                if (targetPrefab == null)
                {
                    Debug.LogError("No prefab " + targetPrefab + " defined for character sku " + _prefabName);
                }
                else
                {
                    prefabGO = NGUITools.AddChild(pictureParent, targetPrefab);
                    // NGUITools.AddChild resets the child's scale to one, so the prefab's own
                    // scale is copied back here.
                    prefabGO.transform.localScale = targetPrefab.transform.localScale;
                    NGUITools.NormalizeWidgetDepths(pictureParent, 15, false);
                }

                if(prefabGO != null)
                {
                    if(_skinName != null)
                    {
                        // The skin goes to the first MrPotato in the new instance or its children.
                        // A null skin leaves the instance as created.
                        MrPotato mrPotato = prefabGO.GetComponentInChildren<MrPotato>();
                        if (mrPotato != null)
                        {
                            mrPotato.SetAs(_skinName);
                        }
                    }
                }
            }
        }
    }

    void SetNameLabel(SSString _value)
    {
        if(nameLabel != null)
        {
            nameLabel.ssString = _value;
            nameLabel.UpdateNGUIText();     // So that when we call the typewriter effect it knows which the final label is
            SSTypewriterEffect typeWriter = nameLabel.GetComponent<SSTypewriterEffect>();
            if(typeWriter != null)
            {
                // Resetting with the same text restarts the typewriter on the new name.
                typeWriter.Reset(_value.Text);
            }
        }
    }

    protected void SetNameLabelActive(bool _value)
    {
        if(nameLabel != null)
        {
            // ResetOffset runs on every toggle, whether showing or hiding, before the label's
            // object changes active state.
            SSTypewriterEffect typeWriter = nameLabel.GetComponent<SSTypewriterEffect>();
            if (typeWriter != null)
            {
                typeWriter.ResetOffset();
            }

            NGUITools.SetActive(nameLabel.gameObject, _value);
        }
    }
}
