// Shared by the tests: one server stand-in in-process, the game started through the Host's own entry,
// and a raw client that plays the other player over the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TestGame : IDisposable
{
	static GameServer.Server server;
	static int users;

	public readonly Game Game = new Game();
	public readonly string User, SaveFolder;
	public string Started;

	public static GameServer.Server Server
	{
		get
		{
			if (server == null)
			{
				// Created once on first use and shared by every test; clients read the port back
				// from Server.Port.
				server = new GameServer.Server(0);
				server.Start();
			}
			return server;
		}
	}

	/// <summary>
	/// A counter plus the process id keeps names distinct, e.g. "pilot3_4120", so users and save
	/// folders do not clash between tests or runs.
	/// </summary>
	public static string NewUser(string prefix) { return prefix + (++users) + "_" + Environment.ProcessId; }

	/// <summary>Starts the game as a new player, as the host does; the menus are up when it returns.</summary>
	public TestGame(string prefix = "pilot", bool editor = false)
	{
		User = NewUser(prefix);
		SaveFolder = Path.Combine(Path.GetTempPath(), "warspace-" + User);
		Started = Game.Start(new Settings { Port = Server.Port, User = User, Password = "pw", SaveFolder = SaveFolder, Editor = editor });
	}

	public string Do(params string[] commands)
	{
		string printed = "";
		foreach (string command in commands)
			printed += Game.Execute(command);
		return printed;
	}

	/// <summary>Runs frames of game time until the condition holds; false after the given seconds of game time.</summary>
	public bool WaitFor(Func<bool> condition, float seconds = 60)
	{
		// The condition is checked before each half-second wait; with 60 seconds it gives up after
		// 121 waits, at 60.5 s of game time.
		for (float waited = 0; !condition(); waited += 0.5f)
		{
			if (waited > seconds || !Game.Running) return false;
			Game.Execute("wait 0.5");
		}
		return true;
	}

	public static GameObject Active(string name)
	{
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (t.name == name) return t.gameObject;
		return null;
	}

	public void Dispose()
	{
		// Quit first so the game stops before its save folder is deleted.
		Game.Execute("quit");
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}

/// <summary>The other player: logs in and sends requests over the wire with Interop's own codec.</summary>
public class RawClient : IDisposable
{
	readonly TcpClient client = new TcpClient("127.0.0.1", TestGame.Server.Port);
	int lastId;
	public string User, Id, Key;
	public Dictionary<string, object> Player, Ships;

	public RawClient(string prefix = "rival")
	{
		User = TestGame.NewUser(prefix);
		var reply = Send("9", "user", User, "password", "pw");
		Player = (Dictionary<string, object>)reply.Data["player"];
		Ships = (Dictionary<string, object>)reply.Data["ships"];
		Id = (string)Player["Id"];
		Key = (string)Player["SessionKey"];
	}

	public string ShipId { get { return (string)((Dictionary<string, object>)Ships["0"])["Id"]; } }

	public struct Reply { public bool Ok; public int Code; public Dictionary<string, object> Data; }

	/// <summary>One request: the function code, then key/value pairs; waits for its reply (notices are skipped).</summary>
	public Reply Send(string f, params object[] pairs)
	{
		// Id and Key are set only from the login reply, so the login request itself sends "0" for
		// both.
		var data = new Dictionary<string, object> { { "f", f }, { "_uid", Id ?? "0" }, { "_key", Key ?? "0" }, { "_ver", Interop.Version } };
		for (int i = 0; i < pairs.Length; i += 2) data[(string)pairs[i]] = pairs[i + 1];
		int id = ++lastId;
		Interop.WriteMessage(client.GetStream(), id, 0, true, data);
		Reply reply = new Reply();
		int got;
		// Messages whose id differs from this request's, such as notices, are read and dropped.
		while (Interop.ReadMessage(client.GetStream(), out got, out reply.Code, out reply.Ok, out reply.Data) && got != id) { }
		return reply;
	}

	public void Dispose() { client.Close(); }
}
