/*
 * Confirms and sends a withdraw-from-battle request for the local player's selected ship. Clicking
 * withdraw disables both buttons until the request completes. Success marks the ship as out of
 * battle and closes the popup, and failure shows a message. On either outcome the request is
 * released and the sidebar, play page and bottom bar are asked to refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the withdraw popup.
/// </summary>
public class MenuUI_WithdrawPopup : MonoBehaviour
{
    #region Public Prefab Type Properties

    public UILabel withdrawLabel;
    public UIButton withdrawButton;
    public UIButton cancelButton;

    #endregion



    #region Private Type Fields

    private Request request;

    #endregion



    #region Private Type Methods

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    private void Start()
    {
        EventDelegate.Add(withdrawButton.onClick, OnWithdrawClick);
        EventDelegate.Add(cancelButton.onClick, OnCancelClick);
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable()
    {
        // Reset on every open so progress or failure text from an earlier attempt does not remain.
        withdrawLabel.text = "Withdrawing will forefit the battle, please confirm:";
    }

    /// <summary>
    /// Raises the withdraw click event.
    /// </summary>
    private void OnWithdrawClick()
    {
        // Both buttons are disabled so a second withdraw or a cancel can't happen while the
        // request is pending.
        withdrawButton.isEnabled = cancelButton.isEnabled = false;

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("f", "10");
        // The ship Id and the name shown below both come from SelectedShipIndex.
        data.Add("sid", Player.Local.Ships[Player.Local.SelectedShipIndex].Id);

        request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
        request.OnComplete += OnRequestResult;

        withdrawLabel.text = Player.Local.Ships[Player.Local.SelectedShipIndex].Name + " is withdrawing from battle...";
    }

    /// <summary>
    /// Raises the cancel click event.
    /// </summary>
    private void OnCancelClick()
    {
        GetComponent<MenuUI_Popup>().Close();
    }

    /// <summary>
    /// Raises the request result event.
    /// </summary>
    private void OnRequestResult()
    {
        // Buttons come back on either outcome, so after a failure the user can retry or cancel.
        withdrawButton.isEnabled = cancelButton.isEnabled = true;

        if (Request.current.successful)
        {
            Player.Local.Ships[Player.Local.SelectedShipIndex].IsInBattle = false;
            GetComponent<MenuUI_Popup>().Close();
        }
        else
        {
            withdrawLabel.text = "Unable to withdraw from battle at this time.";
        }

        request.OnComplete -= OnRequestResult;
        request = null;

        // These refreshes run whether or not the withdraw succeeded.
        MenuUI.Instance.Sidebar.QueryShipStatus();
        MenuUI.Instance.Play.RefreshState();
        MenuUI.Instance.BottomBar.ConsumeGameResults();
    }

    #endregion
}
