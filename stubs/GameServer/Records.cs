// Stand-in for WarSpace's game server: the in-memory records it keeps (not the real server's data model).
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace GameServer
{
	// One connection of a client; writes are serialized so a push notice cannot interleave with a reply.
	class Conn
	{
		public TcpClient Tcp;
		public NetworkStream Stream;
		public Conn(TcpClient t) { Tcp = t; t.NoDelay = true; Stream = t.GetStream(); }
		public void Send(byte[] frame) { try { lock (this) Stream.Write(frame, 0, frame.Length); } catch (Exception) { } }
		public void Close() { try { Tcp.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { } Tcp.Close(); }	// Shutdown wakes a blocked read
	}

	// A player: the game's own Player (AllData, Password, Ships by slot), plus what only the server knows.
	class Account
	{
		public Player P = new Player();
		public bool Ai;
		public Conn Conn;
		public Dictionary<string, object> Ach = new Dictionary<string, object>();	// the f=8 answer itself: "<id>", "fb_<id>", "reward_<id>"
		public List<Game> Pending = new List<Game>();	// finished games whose result this player has not fetched (f=19)
	}

	class Round
	{
		public string[] Plan = new string[2], Blob = new string[2], State = new string[2];	// per side: f=6 blob, f=2 blob, f=2 state "0"/"1"/"2"
	}

	class Game
	{
		public int Id, Type, Map, Winner = -1;	// Type: 0 legacy (and challenges), 1 Star League, 2 Star League against the AI persona
		public bool Challenge, Finished;
		public Account[] A = new Account[2];	// side 0 is pid1, side 1 is pid2
		public Ship[] S = new Ship[2];
		public bool[] Told = new bool[2];	// the side has been given this game (game/game_resume/f=7 RC 3/f=13)
		public List<Round> Rounds = new List<Round>();
		public float[] Reward = new float[2];
		public string Cause;	// "0" decided by withdrawal, "1" by destruction
		public DateTime End;
		public int Side(Account a) { return A[0] == a ? 0 : A[1] == a ? 1 : -1; }
	}

	class Challenge
	{
		public int Id, State;	// 0 pending, 1 refused, 3 accepted
		public Account From, To;
		public Ship FromShip, ToShip;
		public Game G;
	}

	class Stats { public float Rating; public int Points, W, D, L; }

	class Row { public Account A; public Ship S; public Stats St; }
}
