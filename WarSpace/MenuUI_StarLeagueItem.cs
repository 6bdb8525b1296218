using UnityEngine;

/// <summary>
/// One row of the star league table. Only label references live here; the code that builds the row
/// fills each one.
/// </summary>
public class MenuUI_StarLeagueItem : MonoBehaviour 
{
    /// <summary>Rank (Number)</summary>
	public UILabel rank;
    /// <summary>Weight Class (Lightweight - Superheavyweight)</summary>
	public UILabel weightClass;
    /// <summary>Ship Name (Ship's Name)</summary>
	public UILabel shipName;
    /// <summary>Player Name (Player's Name)</summary>
	public UILabel playerName;
    /// <summary>Wins (Number)</summary>
	public UILabel wins;
    /// <summary>Draws (Number)</summary>
	public UILabel draws;
    /// <summary>Losses (Number)</summary>
	public UILabel losses;
    /// <summary>Win Percentage (Ratio)</summary>
	public UILabel rating;
}
