/*
 * Holds the sixteen known achievements in one static dictionary keyed by integer id, each starting
 * with only its title. The ids run 3–7, 16–21 and 25–29, with gaps, so lookups go by key and never
 * by position.
 */
using System.Collections.Generic;

/// <summary>
/// The field is public, static and not readonly, so any code can add, change or replace entries;
/// the indexer throws KeyNotFoundException for an id not in the table.
/// </summary>
public static class Achievements
{
	// Filled in from the server by MenuUI_BottomBar (f=8); unlocked with f=18
	public static Dictionary<int, Achievement> AllAchievements = new Dictionary<int, Achievement>
	{
		{ 3,	new Achievement( "Daily Top Ten" ) },
		{ 4,	new Achievement( "Weekly Top Ten" ) },
		{ 5,	new Achievement( "All-Time Top Ten" ) },
		{ 6,	new Achievement( "Commander: Destroyer Class" ) },
		{ 7,	new Achievement( "Captain: Battleship Class" ) },
		{ 16,	new Achievement( "Flawless Victory" ) },
		{ 17,	new Achievement( "War of Attrition" ) },
		{ 18,	new Achievement( "Giant Slayer" ) },
		{ 19,	new Achievement( "Lightning Strike" ) },
		{ 20,	new Achievement( "Explorer" ) },
		{ 21,	new Achievement( "Never Give Up" ) },
		{ 25,	new Achievement( "Frigate Class" ) },
		{ 26,	new Achievement( "Cruiser Class" ) },
		{ 27,	new Achievement( "Heavy Cruiser Class" ) },
		{ 28,	new Achievement( "Dreadnought Class" ) },
		{ 29,	new Achievement( "Elite Hunter" ) },
	};
}
