/*
 * Hides this popup whenever the player's stored flag is set, and saves the toggle's value into
 * that flag whenever it changes.
 */
using UnityEngine;

public class BattleUI_DisableablePopup : MonoBehaviour
{
    public UIToggle disable;

    public Player.UsefulBooleans StoredValue;
    void Start()
    {
        EventDelegate.Add(disable.onChange, OnDisableChange);
    }

    void OnEnable()
    {
        Utilities.VerifyLocalData();
        if (Player.Local.UsefulBools[(int)StoredValue])
            this.gameObject.SetActive(false);
    }

    void OnDisableChange()
    {
        Utilities.VerifyLocalData();
        // StoredValue picks which stored flag this popup owns.
        Player.Local.UsefulBools[(int)StoredValue] = disable.value;
        Utilities.SaveState(Player.Local, "local");
    }
}
