/*
 * Renames the player for 100 Eonars taken from Salvage. OnOkClick checks the name locally, then
 * sends a "27" runtime request carrying the new and old names. On success, OnRenameComplete
 * charges the player, updates both stored names and the profile labels, and saves. On a local
 * rejection or a server failure, a generic prompt replaces this popup, and OnRestore reopens the
 * popup when the prompt closes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuUI_RenamePlayer : MonoBehaviour
{
    public UIInput rename;
    public UIButton ok;
    public UIButton cancel;
    public UILabel okText;

    void Start()
    {
        UIEventListener.Get(ok.gameObject).onClick += OnOkClick;
    }

    void OnEnable()
    {
        // The balance is read only when the popup opens. The button and its label both follow the
        // 100 Eonar price.
        ok.isEnabled = Player.Local.Salvage >= 100f;

        if (Player.Local.Salvage < 100f)
        {
            okText.text = "Not enough Eonars";
        }
        else
        {
            okText.text = "Rename";
        }
    }

    void OnOkClick(GameObject obj)
    {
        if (rename.value.Length < 3)
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Invalid Name";
            MenuUI.Instance.GenericPrompt.Detail.text = "Sorry that name is too short, we need at least 3 characters.";
            // OnRestore is hooked to the prompt's close so this popup comes back after the
            // message. It unhooks itself, so handlers do not pile up over repeated rejections.
            MenuUI.Instance.GenericPrompt.GetComponent<MenuUI_Popup>().OnPopupClosed += OnRestore;
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            GetComponent<MenuUI_Popup>().Close();
            return;
        }

        if (rename.value == Player.Local.username)
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Invalid Name";
            MenuUI.Instance.GenericPrompt.Detail.text = "You're already called that!";
            MenuUI.Instance.GenericPrompt.GetComponent<MenuUI_Popup>().OnPopupClosed += OnRestore;
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            GetComponent<MenuUI_Popup>().Close();
            return;
        }

        // The input and both buttons stay locked while the request is pending. OnRenameComplete
        // unlocks them whatever the result.
        ok.isEnabled = false;
        cancel.isEnabled = false;
        rename.GetComponent<Collider>().enabled = false;

        var data = new Dictionary<string, object>();
        data.Add("f", "27");   // Rename Player
        data.Add("id", "25");
        data.Add("new_name", rename.value);
		data.Add("old_name", Player.Local.Username);        
		Request req = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
        req.OnComplete += OnRenameComplete;
    }

    void OnRenameComplete()
    {
        rename.GetComponent<Collider>().enabled = true;
        ok.isEnabled = true;
        cancel.isEnabled = true;

        if (Request.current.successful)
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Success";
            MenuUI.Instance.GenericPrompt.Detail.text = "I now name thee: '" + rename.value + "'.\n\nGood luck in Battle!";            
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            // The 100 Eonars are deducted only after the server accepts the name, which matches
            // the "not charged" message on failure.
            Player.Local.Salvage -= 100f;
            MenuUI.Instance.NotifyEonarChange(false);
            GetComponent<MenuUI_Popup>().Close();            
            // Both name fields are set: the duplicate check above reads username, while the
            // request sends Username.
            Player.Local.Username = rename.value;
            Player.Local.username = rename.value;
            MenuUI.Instance.BottomBar.profileName.text = rename.value;
            MenuUI.Instance.Settings.profileName.text = rename.value;   
            Utilities.SaveState(Player.Local, "local");
        }
        else
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Error";
            MenuUI.Instance.GenericPrompt.Detail.text = "Sorry, that name is unavailable. You have not been charged.";
            MenuUI.Instance.GenericPrompt.GetComponent<MenuUI_Popup>().OnPopupClosed += OnRestore;
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            GetComponent<MenuUI_Popup>().Close();
        }
    }

    void OnRestore()
    {
        MenuUI.Instance.GenericPrompt.GetComponent<MenuUI_Popup>().OnPopupClosed -= OnRestore;
        gameObject.SetActive(true);        
    }
}
