/*
 * Lets the player type a name that is written into a label chosen beforehand and sent to the
 * server. The confirm button stays disabled while the input is empty.
 */
using UnityEngine;

public class PopupInsertName : Popup 
{
    public UIInput inputText;
    public VALLARAButton confirmButton;
    UILabel textToChange;

    protected override void Start()
    {
        base.Start();
        confirmButton.isEnabled = false;
    }
    public void OnConfirm()
    {
        // Without a target label set through SetTextFieldToChange, confirming does nothing and the
        // popup stays open.
        if (textToChange != null)
        {
            textToChange.text = inputText.value;
            InstanceManager.RequestNetwork.SaveUserName(inputText.value);
            Close();
        }
    }
    public void OnClose()
    {
        Close();
    }
    public void OnInsertText()
    {
        // Re-evaluated on each text change, so clearing the field disables confirm again.
        confirmButton.isEnabled = !string.IsNullOrEmpty(inputText.value);
    }

    public void SetTextFieldToChange(UILabel field)
    {
        textToChange = field;
    }
}
