/*
 * Holds one challenge: id, opponent player and ship, game id, time.
 */
using System;

public class Challenge
{
	public int challengeId;
	public Player OpponentPlayer;
	public Ship OpponentShip;
	public int gameId;
	public DateTime Timestamp;
}
