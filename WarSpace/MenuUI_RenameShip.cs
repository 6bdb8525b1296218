/*
 * Renames the selected ship for 20 Eonars. After the same local checks as the player rename, it
 * updates the ship's Name field through a reliable parameter sync. Only when that succeeds does it
 * store the name locally, charge the player and notify the menu of the balance and attribute
 * change. A rejected or failed rename shows a prompt, and OnRestore reopens this popup after it
 * closes.
 */
using UnityEngine;

public class MenuUI_RenameShip : MonoBehaviour
{
    public UIInput rename;
    public UIButton ok;

    void Start()
    {
        UIEventListener.Get(ok.gameObject).onClick += OnOkClick;
    }

    void OnEnable()
    {
        ok.isEnabled = Player.Local.Salvage >= 20f;
    }

    void OnOkClick(GameObject obj)
    {
        // The ship is read when OK is pressed, so the rename targets whichever ship is selected at
        // that moment.
        var ship = Player.Local.Ships[Player.Local.SelectedShipIndex];

        if (rename.value.Length < 3)
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Invalid Name";
            MenuUI.Instance.GenericPrompt.Detail.text = "Sorry that name is too short, we need at least 3 characters.";
            MenuUI.Instance.GenericPrompt.GetComponent<MenuUI_Popup>().OnPopupClosed += OnRestore;
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            GetComponent<MenuUI_Popup>().Close();
            return;
        }
        
        if (rename.value == ship.Name)
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Invalid Name";
            MenuUI.Instance.GenericPrompt.Detail.text = "Your ship already bears that name.";
            MenuUI.Instance.GenericPrompt.GetComponent<MenuUI_Popup>().OnPopupClosed += OnRestore;
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            GetComponent<MenuUI_Popup>().Close();
            return;
        }        
        
        ok.isEnabled = false;
        rename.GetComponent<Collider>().enabled = false;
        // The local Name is not changed here; OnRenameComplete sets it only after the sync
        // succeeds.
        Utilities.SyncParameterReliable(ship, "Name", rename.value).OnComplete += OnRenameComplete;
    }

    void OnRenameComplete()
    {
        rename.GetComponent<Collider>().enabled = true;
        ok.isEnabled = true;

        if (Request.current.successful)
        {
            Player.Local.Ships[Player.Local.SelectedShipIndex].Name = rename.value;
            MenuUI.Instance.GenericPrompt.Title.text = "Success";
            MenuUI.Instance.GenericPrompt.Detail.text = "Opponents will now tremble at the sight of '" + rename.value + "'";
            MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
            // The 20 Eonars are deducted only on success, then the balance and ship attribute
            // changes are announced.
            Player.Local.Salvage -= 20f;
            MenuUI.Instance.NotifyEonarChange(false);
            MenuUI.Instance.NotifyShipAttributeChange();
            GetComponent<MenuUI_Popup>().Close();
        }
        else
        {
            MenuUI.Instance.GenericPrompt.Title.text = "Error";
            MenuUI.Instance.GenericPrompt.Detail.text = "Sorry, an error occurred. You have not been charged.";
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
