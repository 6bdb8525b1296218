/*
 * Shows a paged league table of players or ships. Choosing a category shows one container, then
 * the time, points/skill and ship class toggles each reset the range to the first ten and send a
 * league request through Interop. Only one request can be pending, tracked by the request field.
 * Its completion handler builds rows from the response, places them under the table for the
 * current mode, and moves rangeStart/rangeEnd past the rows already shown. Dragging a list past
 * its end asks for the next page without clearing, and a coroutine then waits frames before it
 * repositions the grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the leagues table page.
/// </summary>
public class MenuUI_Stats_Leagues : MonoBehaviour
{
    #region Public Prefab Type Properties

    public UIGrid ShipsLeagueTable;
    public UIGrid LeagueTable;

    /// <summary>
    /// Time window toggles; which one is on picks the "cat" value sent with both player and ship
    /// requests.
    /// </summary>
    public UIToggle allTime;
    public UIToggle week;
    public UIToggle day;
    /// <summary>
    /// Shown only when the table for the current mode has no rows after a response.
    /// </summary>
    public UILabel noQualified;

    public GameObject TableRowPrefab;
    public GameObject ShipRowPrefab;

    /// <summary>
    /// Finishing a drag on either view can request the next page for that list.
    /// </summary>
    public UIScrollView dragPanel;
    public UIScrollView shipsDragPanel;

    #endregion

    #region Private Type Fields

    /// <summary>
    /// Non-null while a league request is pending; both refresh methods return early until the
    /// completion handler clears it.
    /// </summary>
    private Request request;

    public GameObject playersContainer;
    public GameObject shipsContainer;

    /// <summary>
    /// Holds the players/ships choice; OnEnable shows it and choosing a category hides it again.
    /// </summary>
    public GameObject categoryHeader;

    public UIButton players;
    public UIButton ships;

    /// <summary>
    /// Points vs skill ordering for players; this picks the "order" value and which column each row
    /// shows.
    /// </summary>
    public UIToggle playerPoints;
    public UIToggle playerRating;

    public UIToggle shipPoints;
    public UIToggle shipRating;

    public UILabel orderLabel;
    public UILabel orderLabelShips;

    /// <summary>
    /// Ship class filters; the array index of each toggle that is on is sent as a request key.
    /// </summary>
    public UIToggle[] classToggles;

    /// <summary>
    /// Handlers that start a fresh list set 0 and 10; after each response these become childCount+1
    /// and childCount+10, so 10 rows gives 11 and 20.
    /// </summary>
    private int rangeStart = 0;
    private int rangeEnd = 5;

    /// <summary>
    /// Selects which table new rows go into and which table's child count drives the next range.
    /// </summary>
    private bool playersMode;

    #endregion

    #region Private Type Methods

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    private void Start()
    {
        // Each handler acts only when its toggle turns on, so a toggle turning off sends nothing.
        EventDelegate.Add(allTime.onChange, OnAllTimeChange);
        EventDelegate.Add(week.onChange, OnWeeklyChange);
        EventDelegate.Add(day.onChange, OnDailyChange);

        // Drag-finished hooks are what load further pages.
        dragPanel.onDragFinished += OnDragFinished;
        shipsDragPanel.onDragFinished += OnShipDragFinished;

        // Player category: hides the ships list and the category buttons, then loads the first ten
        // players from scratch.
        UIEventListener.Get(players.gameObject).onClick += (o) =>
        {
            shipsContainer.gameObject.SetActive(false);
            playersContainer.gameObject.SetActive(true);

            players.gameObject.SetActive(false);
            ships.gameObject.SetActive(false);

            categoryHeader.gameObject.SetActive(false);

            playersMode = true;
            rangeStart = 0;
            rangeEnd = 10;
            RefreshForSelectionPlayers(true);
        };

        UIEventListener.Get(ships.gameObject).onClick += (o) =>
        {
            shipsContainer.gameObject.SetActive(true);
            playersContainer.gameObject.SetActive(false);

            players.gameObject.SetActive(false);
            ships.gameObject.SetActive(false);

            categoryHeader.gameObject.SetActive(false);

            playersMode = false;
            rangeStart = 0;
            rangeEnd = 10;
            RefreshForSelectionShips(true);
        };

        UIEventListener.Get(playerPoints.gameObject).onClick += (o) =>
        {
            week.gameObject.SetActive(true);
            day.gameObject.SetActive(true);

            rangeStart = 0;
            rangeEnd = 10;
            orderLabel.text = "Points";
            RefreshForSelectionPlayers(true);
        };

        // Skill ordering is only offered for all time, so weekly and daily are hidden; if allTime
        // was off, setting it fires OnAllTimeChange, which sends the request, and the call below
        // then returns because a request is pending.
        UIEventListener.Get(playerRating.gameObject).onClick += (o) =>
        {
            allTime.value = true;

            week.gameObject.SetActive(false);
            day.gameObject.SetActive(false);

            rangeStart = 0;
            rangeEnd = 10;
            orderLabel.text = "Skill";
            RefreshForSelectionPlayers(true);
        };

        UIEventListener.Get(shipPoints.gameObject).onClick += (o) =>
        {
            rangeStart = 0;
            rangeEnd = 10;
            orderLabelShips.text = "Points";
            RefreshForSelectionShips(true);
        };

        UIEventListener.Get(shipRating.gameObject).onClick += (o) =>
        {
            rangeStart = 0;
            rangeEnd = 10;
            orderLabelShips.text = "Skill";
            RefreshForSelectionShips(true);
        };

        // Any class toggle click restarts the ship list from the first ten.
        foreach (UIToggle toggle in classToggles)
        {
            UIEventListener.Get(toggle.gameObject).onClick += (o) =>
            {
                rangeStart = 0;
                rangeEnd = 10;
                RefreshForSelectionShips(true);
            };
        }

        // Both lists start ordered by points.
        playerPoints.value = true;
        shipPoints.value = true;
        playerRating.value = false;
        shipRating.value = false;
    }



    /// <summary>
    /// Raises the all time change event.
    /// </summary>
    private void OnAllTimeChange()
    {
        if (allTime.value)
        {
            rangeStart = 0;
            rangeEnd = 10;
            RefreshForSelectionPlayers(true);
        }
    }



    /// <summary>
    /// Raises the weekly change event.
    /// </summary>
    private void OnWeeklyChange()
    {
        if (week.value)
        {
            rangeStart = 0;
            rangeEnd = 10;
            RefreshForSelectionPlayers(true);
        }
    }



    /// <summary>
    /// Raises the daily change event.
    /// </summary>
    private void OnDailyChange()
    {
        if (day.value)
        {
            rangeStart = 0;
            rangeEnd = 10;
            RefreshForSelectionPlayers(true);
        }
    }

    /// <summary>
    /// Raises the enable event.
    /// </summary>
    private void OnEnable()
    {
        // Each time the page opens it returns to the category choice with both lists hidden.
        week.gameObject.SetActive(true);
        day.gameObject.SetActive(true);

        shipsContainer.gameObject.SetActive(false);
        playersContainer.gameObject.SetActive(false);

        players.gameObject.SetActive(true);
        ships.gameObject.SetActive(true);

        categoryHeader.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        // Restores the weekly and daily toggles that skill ordering may have hidden.
        week.gameObject.SetActive(true);
        day.gameObject.SetActive(true);
    }

    /// <summary>
    /// Raises the drag finished event.
    /// </summary>
    private void OnDragFinished()
    {
        // The panel's constrain offset for the content bounds; a negative y is taken as the list
        // being pulled past its end.
        Vector3 constraint = dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(dragPanel.bounds.min, dragPanel.bounds.max);

        if (constraint.y < 0f)
        {
            // clear is false, so the next page is appended to the rows already shown.
            RefreshForSelectionPlayers(false);
        }
    }

    /// <summary>
    /// Raises the ship drag finished event.
    /// </summary>
    private void OnShipDragFinished()
    {
        Vector3 constraint = shipsDragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(shipsDragPanel.bounds.min, shipsDragPanel.bounds.max);

        if (constraint.y < 0f)
        {
            RefreshForSelectionShips(false);
        }
    }

    /// <summary>
    /// Refreshs the for selection players.
    /// </summary>
    /// <param name="clear">If set to <c>true</c> clear.</param>
    private void RefreshForSelectionPlayers(bool clear)
    {
        // If we're already waiting for a league request, bail.
        if (request != null)
        {
            // Prevents overlapping requests; clicks made while one is pending are dropped.
            return;
        }

        // Clear the league table.
        if (clear)
        {
            // Both tables are emptied whatever the mode, so switching category never leaves stale
            // rows.
            foreach (Transform transform in LeagueTable.transform)
            {
                Destroy(transform.gameObject);
            }
            foreach (Transform transform in ShipsLeagueTable.transform)
            {
                Destroy(transform.gameObject);
            }
        }

        // Create the data packet.
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("f", "12");
        data.Add("con", "players");
        // allTime takes precedence over week; if neither is on, "Live Daily" is sent.
        data.Add("cat", allTime.value ? "All Time" : week.value ? "Live Weekly" : "Live Daily");
        data.Add("order", playerRating.value ? "rating" : "points");
        // Range bounds come from the defaults set by the handlers or from the previous response.
        data.Add("s", rangeStart);
        data.Add("e", rangeEnd);

        // Send and set up the request.
        request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
        // The handler is removed again when the response arrives.
        request.OnComplete += OnLeagueRequestComplete;
        // Tag carries the clear flag to the completion handler, which passes it to RefreshGrid to
        // decide whether to reset scrolling.
        request.Tag = clear;

        // Update our points/rating label.
        orderLabel.text = playerPoints.value ? "Points" : "Skill";
    }

    /// <summary>
    /// Refreshs the for selection ships.
    /// </summary>
    /// <param name="clear">If set to <c>true</c> clear.</param>
    private void RefreshForSelectionShips(bool clear)
    {
        // If we're already waiting for a league request, bail.
        if (request != null)
        {
            return;
        }

        // Clear the league table.
        if (clear)
        {
            foreach (Transform transform in LeagueTable.transform)
            {
                Destroy(transform.gameObject);
            }
            foreach (Transform transform in ShipsLeagueTable.transform)
            {
                Destroy(transform.gameObject);
            }
        }

        // If we're not in player mode and have no categories selected, bail.
        if (!playersMode)
        {
            // In ship mode at least one class must be selected; with none, the tables are cleared
            // and no request is sent.
            bool noneChecked = true;

            foreach (UIToggle toggle in classToggles)
            {
                if (toggle.value)
                {
                    noneChecked = false;
                    break;
                }
            }

            if (noneChecked)
            {
                return;
            }
        }

        // Create the data packet.
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("f", "12");
        data.Add("con", "ships");
        data.Add("cat", allTime.value ? "All Time" : week.value ? "Live Weekly" : "Live Daily");
        data.Add("order", shipRating.value ? "rating" : "points");

        // Each selected class adds its index as a key, so classes 0 and 2 on add "0" and "2", each
        // set to "1".
        for (int i = 0; i < classToggles.Length; i++)
        {

            if (classToggles[i].value)
            {

                data.Add(i.ToString(), "1");

            }

        }
        data.Add("s", rangeStart);
        data.Add("e", rangeEnd);

        // Send and set up the request.
        request = Interop.Instance.SendRequest(data, Interop.OperationCodes.Runtime);
        request.OnComplete += OnLeagueRequestComplete;
        request.Tag = clear;

        // Update our points/rating label.
        orderLabelShips.text = shipPoints.value ? "Points" : "Skill";
    }

    /// <summary>
    /// Raises the league request complete event.
    /// </summary>
    private void OnLeagueRequestComplete()
    {
        // If there's no data, bail.
        var data = Request.current.Response;
        // With no response data the player table is cleared and the request is released so a later
        // refresh can run.
        if (data == null)
        {
            // Clear the league table.
            foreach (Transform transform in LeagueTable.transform)
            {
                Destroy(transform.gameObject);
            }

            if (request != null)
            {
                request.OnComplete -= OnLeagueRequestComplete;
                request = null;
            }
            return;
        }

        // For each entry, create the new player.
        foreach (var kvp in data)
        {
            // Create the player data.
            Player player = new Player();
            // Utilities.SyncData fills the Player from this entry's dictionary.
            Utilities.SyncData(player, kvp.Value as Dictionary<string, object>);

            // Create the row and populate it.
            GameObject rowObject = Instantiate(TableRowPrefab);
            MenuUI_LeagueRankItem leagueRank = rowObject.GetComponent<MenuUI_LeagueRankItem>();

            // Anchors the row to the drag panel, then drops the bottom and top targets so the
            // panel only sets its sides.
            leagueRank.Background.SetAnchor(dragPanel.gameObject, 0, -60, 0, 0);
            leagueRank.Background.bottomAnchor.target = null;
            leagueRank.Background.topAnchor.target = null;

            // Rank zero-padded to nine digits so names sort by rank as text, e.g. rank 42 becomes
            // "000000042".
            rowObject.name = player.Rank.ToString("D9");
            leagueRank.Data = player;

            if (!playersMode)
            {
                // Ship rows show the ship name above its owner's username.
                leagueRank.Name.text = player.ShipName + "\n" + player.Username;
                leagueRank.transform.parent = ShipsLeagueTable.transform;
                // Points or skill column is shown to match the current ordering.
                leagueRank.Points.gameObject.SetActive(shipPoints.value);
                leagueRank.Rating.gameObject.SetActive(shipRating.value);
            }
            else
            {
                leagueRank.transform.parent = LeagueTable.transform;
                leagueRank.Points.gameObject.SetActive(playerPoints.value);
                leagueRank.Rating.gameObject.SetActive(playerRating.value);
            }

            // Scale and position are reset after reparenting; the grid lays the rows out later.
            leagueRank.transform.localScale = Vector3.one;
            leagueRank.transform.localPosition = Vector3.zero;

            rowObject.SetActive(true);

            // The local player's own row ranked beyond rangeEnd is removed at once;
            // DestroyImmediate keeps it out of the child counts below, e.g. 10 rows plus the local
            // player at rank 57 still gives a next range of 11 to 20.
            if (player.Username == Player.Local.Username && player.Rank > rangeEnd)
            {
                DestroyImmediate(rowObject);
            }
        }

        if (playersMode)
        {

            // The next page starts right after the rows now present.
            rangeStart = LeagueTable.transform.childCount + 1;
            rangeEnd = LeagueTable.transform.childCount + 10;

            noQualified.gameObject.SetActive(LeagueTable.transform.childCount == 0);
            
        }
        else
        {

            rangeStart = ShipsLeagueTable.transform.childCount + 1;
            rangeEnd = ShipsLeagueTable.transform.childCount + 10;

            noQualified.gameObject.SetActive(ShipsLeagueTable.transform.childCount == 0);
            
        }

        // Start a routine that will refresh the grid.
        if (gameObject.activeInHierarchy)
        {
            // Coroutines can't start on an inactive object, so the grid refresh is skipped when
            // the page is hidden.
            StartCoroutine("RefreshGrid", request.Tag);
        }

        // Delete the request.
        request.OnComplete -= OnLeagueRequestComplete;
        // Clearing the field lets the next refresh send a new request.
        request = null;
    }


    /// <summary>
    /// Refresh the table grid with the new data.
    /// </summary>
    /// <param name="reset">If set to <c>true</c> reset.</param>
    private IEnumerator RefreshGrid(object reset)
    {
        // Waiting for the end of the frame lets the new rows settle before the scroll views are
        // reset.
        yield return new WaitForEndOfFrame();

        // reset is the boxed clear flag from request.Tag.
        if ((bool)reset)
        {
            dragPanel.ResetPosition();
            shipsDragPanel.ResetPosition();
        }

        yield return new WaitForEndOfFrame();

        // Repositioning is flagged both before and after activating the rows so the grid lays out
        // the active set.
        LeagueTable.repositionNow = true;

        foreach (Transform transform in LeagueTable.transform)
        {
            transform.gameObject.SetActive(true);
        }

        LeagueTable.repositionNow = true;
        ShipsLeagueTable.repositionNow = true;

        foreach (Transform transform in ShipsLeagueTable.transform)
        {
            transform.gameObject.SetActive(true);
        }

        ShipsLeagueTable.repositionNow = true;

        // Resetting again after the layout puts a freshly cleared list back at its start.
        if ((bool)reset)
        {
            dragPanel.ResetPosition();
            shipsDragPanel.ResetPosition();
        }

        yield return new WaitForEndOfFrame();
    }

    #endregion
}
