/*
 * Shows a version-mismatch popup when Interop raises OnVersionMismatch, and logs the user out when
 * that popup closes. Start hooks the popup, makes its panel fully opaque, then hides the object
 * and stops its tweens until the mismatch event activates it.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles the version failed popup.
/// </summary>
public class MenuUI_Version : MonoBehaviour
{
    #region Public Prefab Type Properties

    public UIButton button;

    #endregion



    #region Private Type Methods

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    private void Start()
    {
        GetComponent<MenuUI_Popup>().OnPopupClosed += MenuUI_Version_OnPopupClosed;
        GetComponent<MenuUI_Popup>().ScreenPanel.alpha = 1.0f;

        gameObject.SetActive(false);
        iTween.Stop(gameObject);

        Interop.Instance.OnVersionMismatch += HandleVersionMismatch;
    }

    void MenuUI_Version_OnPopupClosed()
    {
        Utilities.Logout();
    }

    void OnDestroy()
    {
        // Unsubscribes so the Interop instance no longer calls into this destroyed object.
        Interop.Instance.OnVersionMismatch -= HandleVersionMismatch;
    }

    void HandleVersionMismatch()
    {
        gameObject.SetActive(true);
    }

    #endregion
}
