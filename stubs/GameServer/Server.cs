// Stand-in for WarSpace's game server: a plain in-memory server, NOT the real one. It answers every function code the
// client sends (shared/PROTOCOL.md, plus 9 login, 4 parameter sync, 13 challenge answer) from the state earlier requests built.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace GameServer
{
	public class Server
	{
		public int Port;
		public string RequiredVersion = Interop.Version;
		public string MotdTitle = "Welcome to WarSpace", MotdText = "All services running normally.";
		public DateTime MotdTime = DateTime.Now;

		TcpListener listener;
		readonly List<Conn> conns = new List<Conn>();
		readonly object gate = new object();
		readonly Random rnd = new Random();
		int seq;
		readonly List<Account> accounts = new List<Account>();
		readonly List<Game> games = new List<Game>(), finished = new List<Game>();
		readonly List<(Account A, Ship S, bool Sl)> queue = new List<(Account A, Ship S, bool Sl)>();
		readonly List<Challenge> challenges = new List<Challenge>();

		public Server(int port) { Port = port; }

		// Listens on 127.0.0.1:Port (0 = a free port, then Port tells which). State survives Stop/Start.
		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			var l = listener;
			new Thread(() => Accept(l)) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			if (listener != null) listener.Stop();
			listener = null;
			lock (conns) { foreach (var c in conns) c.Close(); conns.Clear(); }
		}

		void Accept(TcpListener l)
		{
			try
			{
				while (true)
				{
					var c = new Conn(l.AcceptTcpClient());
					lock (conns) conns.Add(c);
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		void Serve(Conn c)
		{
			try
			{
				int id, code; bool ok; D data;
				while (Interop.ReadMessage(c.Stream, out id, out code, out ok, out data))
				{
					byte[] reply;
					lock (gate)
					{
						var r = Handle(c, data ?? new D());
						reply = Frame(id, r.Item1, r.Item2, r.Item3);
					}
					c.Send(reply);
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			finally
			{
				c.Close();
				lock (conns) conns.Remove(c);
				lock (gate) queue.RemoveAll(q => q.A.Conn == c);	// a vanished client waits in no queue
			}
		}

		static byte[] Frame(int id, int code, bool ok, D data)
		{
			var m = new MemoryStream();
			Interop.WriteMessage(m, id, code, ok, data);
			return m.ToArray();
		}

		static (int, bool, D) Ok(D d, int rc = 0) { return (rc, true, d); }
		static (int, bool, D) Fail(int rc = 0) { return (rc, false, new D()); }
		static string S(object o) { return Convert.ToString(o, CultureInfo.InvariantCulture); }
		static string S(D p, string k) { object v; return p.TryGetValue(k, out v) && v != null ? S(v) : null; }
		static int I(D p, string k) { int n; return int.TryParse(S(p, k), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0; }
		static string Now() { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

		(int, bool, D) Handle(Conn c, D p)
		{
			int f = I(p, "f");
			// a client of another version is refused; one already in the game hears of it (notice 2)
			if (RequiredVersion != null && S(p, "_ver") != RequiredVersion)
			{
				if (f != 9) c.Send(Frame(0, 2, true, new D()));
				return Fail(2);
			}
			if (f == 9) return Login(c, p);
			var a = accounts.Find(x => !x.Ai && S(x.P.Id) == S(p, "_uid") && S(x.P.SessionKey) == S(p, "_key"));
			if (a == null) return Fail();
			a.Conn = c;
			Ship ship;
			Game g;
			Challenge ch;
			switch (f)
			{
				case 0: case 1: case 2: case 6: return Battle(a, f, p);
				case 3: case 31:
					g = games.Find(x => !x.Finished && !x.Challenge && (x.Type == 1) == (f == 31) && x.Side(a) >= 0 && !x.Told[x.Side(a)]);
					return Ok(g == null ? new D() : View(g, g.Side(a), false));
				case 14: case 30: case 33:
					ship = Own(a, I(p, "shipId"));
					if (ship == null) return Fail();
					g = Active(ship);
					if (g != null) return Ok(View(g, g.Side(a), true));
					queue.RemoveAll(q => q.A == a);
					if (f == 33) return Ok(View(NewGame(2, a, ship, Persona(), AiShip(ship)), 0, false));
					var other = queue.FirstOrDefault(q => q.Sl == (f == 30) && q.A != a && Active(q.S) == null);
					if (other.A == null) { queue.Add((a, ship, f == 30)); return Ok(new D()); }
					queue.Remove(other);
					return Ok(View(NewGame(f == 30 ? 1 : 0, other.A, other.S, a, ship), 1, false));
				case 15: case 32:
					queue.RemoveAll(q => q.A == a);
					return Ok(new D());
				case 4: return Sync(a, p);
				case 5:
					var st = new D();
					foreach (var s in a.P.Ships)
					{
						if (s == null) continue;
						g = Active(s);
						if (g != null) st[S(s.Id)] = new[] { "in_game", "in_game_sl", "in_game_sl_ai" }[g.Type] + (Waits(g, g.S[0] == s ? 0 : 1) ? "_waiting" : "");
						else if (challenges.Exists(x => x.FromShip == s && x.State == 0)) st[S(s.Id)] = "challenging";
					}
					return Ok(st);
				case 7:
					ship = Own(a, I(p, "shipId"));
					if (ship == null) return Fail();
					ch = challenges.Find(x => x.FromShip == ship);
					if (ch != null)
					{
						if (ch.State == 0) return Ok(new D(), 2);
						challenges.Remove(ch);
						if (ch.State == 1) return Ok(new D(), 1);
						return Ok(View(ch.G, 0, false), 3);
					}
					ch = challenges.Find(x => x.To == a && x.State == 0);
					if (ch == null || Active(ship) != null) return Ok(new D());
					ch.ToShip = ship;
					return Ok(new D { { "cid", S(ch.Id) }, { "ship", new D(ch.FromShip.AllData) }, { "player", Public(ch.From) } }, 4);
				case 13:
					ch = challenges.Find(x => x.Id == I(p, "cid") && x.To == a && x.State == 0);
					if (ch == null) return Fail();
					if (S(p, "accept") != "1") { ch.State = 1; return Ok(new D()); }
					ship = ch.ToShip ?? a.P.Ships.FirstOrDefault(s => s != null && Active(s) == null);
					if (ship == null || Active(ship) != null || Active(ch.FromShip) != null) return Fail();
					ch.State = 3;
					ch.G = NewGame(0, ch.From, ch.FromShip, a, ship);
					ch.G.Challenge = true;
					return Ok(View(ch.G, 1, false), 3);
				case 21:
					ship = Own(a, I(p, "shipId"));
					if (ship == null) return Fail();
					var to = accounts.Find(x => !x.Ai && x != a && x.P.Username == S(p, "opponentName"));
					if (to == null) return Ok(new D(), 1);
					if (!to.P.Ships.Any(s => s != null && Active(s) == null)) return Ok(new D(), 2);
					if (!to.P.AcceptsChallenges) return Ok(new D(), 3);
					challenges.RemoveAll(x => x.FromShip == ship);
					challenges.Add(new Challenge { Id = ++seq, From = a, FromShip = ship, To = to });
					return Ok(new D());
				case 22:
					ch = challenges.Find(x => x.From == a && S(x.FromShip.Id) == S(p, "shipId"));
					if (ch != null && ch.State == 3) return Ok(new D(), 1);
					challenges.Remove(ch);
					return Ok(new D());
				case 8:
					var ach = new D(a.Ach);
					foreach (var k in ach.Keys) if (k.StartsWith("reward_")) a.Ach[k] = "0";
					return Ok(ach);
				case 18:
					string aid = S(p, "id");
					int n;
					if (!int.TryParse(aid, out n)) return Fail();
					if (!a.Ach.ContainsKey(aid)) { a.Ach[aid] = Now(); a.Ach["fb_" + aid] = "0"; a.Ach["reward_" + aid] = "1"; }
					return Ok(new D());
				case 10:
					ship = Own(a, I(p, "sid"));
					g = ship == null ? null : Active(ship);
					if (g != null)
					{
						int side = g.S[0] == ship ? 0 : 1;
						if (g.Rounds.Count == 0 || g.Rounds[g.Rounds.Count - 1].State.All(x => x != null)) g.Rounds.Add(new Round());
						var r = g.Rounds[g.Rounds.Count - 1];
						r.State[side] = "2";
						if (r.State[1 - side] == null) r.State[1 - side] = "0";
						Finish(g);
					}
					return Ok(new D());
				case 19:
					if (p.ContainsKey("gid"))
					{
						g = finished.Find(x => x.Id == I(p, "gid") && x.Side(a) >= 0);
						if (g == null) return Fail();
						a.Pending.Remove(g);
						return Ok(new D { { "eonars", S(g.Reward[g.Side(a)]) } });
					}
					var res = new D();
					for (int i = 0; i < a.Pending.Count; i++)
					{
						g = a.Pending[i];
						var o = g.A[1 - g.Side(a)];
						var rs = new D { { "eonars", S(g.Reward[g.Side(a)]) }, { "Username", o.P.Username }, { "end", Date(g.End) } };
						if (g.Winner >= 0) rs["winnerId"] = S(g.A[g.Winner].P.Id);
						res["rslt" + i] = rs;
					}
					a.Pending.Clear();
					return Ok(res);
				case 11: return History(a, I(p, "s"), I(p, "e"));
				case 12: return Leagues(a, p);
				case 28:
					int fil = I(p, "fil");
					var sl = SlTable().Where(x => (fil >> Class(x.S.Weight) & 1) != 0).ToList();
					var t = new D();
					for (int rank = Math.Max(I(p, "s"), 1); rank <= Math.Min(I(p, "e"), sl.Count); rank++)
					{
						var x = sl[rank - 1];
						t[S(rank - 1)] = new D { { "str", S(x.S.Weight) }, { "user", x.A.P.Username }, { "ship", x.S.Name }, { "w", S(x.St.W) }, { "d", S(x.St.D) }, { "l", S(x.St.L) }, { "rat", S(x.St.Rating) } };
					}
					return Ok(t);
				case 29:
					ship = Own(a, I(p, "sid"));
					if (ship == null) return Fail();
					var all = SlTable();
					int ur = all.FindIndex(x => x.S == ship) + 1;
					int cr = all.Where(x => Class(x.S.Weight) == Class(ship.Weight)).ToList().FindIndex(x => x.S == ship) + 1;
					return Ok(new D { { "cr", S(cr) }, { "ur", S(ur) }, { "rat", S(ur == 0 ? 0 : all[ur - 1].St.Rating) } });
				case 16:
					int slot = I(p, "SlotIndex");
					if (slot < 0 || slot > 2 || string.IsNullOrEmpty(S(p, "Name"))) return Fail();
					ship = new Ship();
					ship.Id = ++seq;
					ship.SlotIndex = slot;
					ship.Name = S(p, "Name");
					ship.HullIndex = I(p, "HullIndex");
					a.P.Ships[slot] = ship;
					return Ok(new D(ship.AllData));
				case 27:
					string name = S(p, "new_name");
					if (string.IsNullOrEmpty(name) || accounts.Exists(x => x != a && x.P.Username == name)) return Fail();
					a.P.Username = name;
					return Ok(new D());
				case 24:
					return Ok(new D { { "t", MotdTitle }, { "d", MotdText }, { "u", S(new DateTimeOffset(MotdTime).ToUnixTimeSeconds()) } }, 1);
			}
			return Fail();
		}

		(int, bool, D) Login(Conn c, D p)
		{
			string user = S(p, "user"), pw = S(p, "password") ?? "";
			if (string.IsNullOrEmpty(user)) return Fail(1);
			var a = accounts.Find(x => !x.Ai && x.P.Username == user);
			if (a == null)
			{
				a = NewAccount(user, pw);
				var s = new Ship();
				s.Id = ++seq;
				s.Name = "Pioneer";
				s.SlotIndex = 0;
				s.HullIndex = 0;
				a.P.Ships[0] = s;
			}
			else if (a.P.Password != pw) return Fail(1);
			if (a.Conn != null && a.Conn != c) a.Conn.Send(Frame(0, 1, true, new D()));
			a.Conn = c;
			a.P.SessionKey = rnd.Next(1, int.MaxValue);
			var ships = new D();
			foreach (var s in a.P.Ships) if (s != null) ships[S(s.SlotIndex)] = new D(s.AllData);
			return Ok(new D { { "player", new D(a.P.AllData) }, { "ships", ships } });
		}

		Account NewAccount(string name, string pw)
		{
			var a = new Account();
			a.P.Id = ++seq;
			a.P.Username = name;
			a.P.Password = pw;
			a.P.ShipyardSlots = 1;
			a.P.Salvage = 500;
			a.P.AcceptsChallenges = true;
			a.P.ProfilePicture = 0;
			a.P.UseFacebookProfilePicture = false;
			a.P.FacebookId = "0";
			a.P.Rating = 0;
			a.P.Rank = 0;
			a.P.Points = a.P.Wins = a.P.Draws = a.P.Losses = 0;
			a.P.EBonus = a.P.Scans = a.P.Airstrikes = 0;
			accounts.Add(a);
			return a;
		}

		// f=4: "player" or "ship" (only the caller's own), an AllData key (or "Password") and its new string value.
		(int, bool, D) Sync(Account a, D p)
		{
			string name = S(p, "name"), value = S(p, "value");
			if (name == null || value == null) return Fail();
			if (S(p, "target") == "player" && I(p, "id") == a.P.Id)
			{
				if (name == "Password") a.P.Password = value; else a.P.AllData[name] = value;
				return Ok(new D());
			}
			var ship = S(p, "target") == "ship" ? Own(a, I(p, "id")) : null;
			if (ship == null) return Fail();
			ship.AllData[name] = value;
			return Ok(new D());
		}

		// The server's AI persona for Star League games against the AI (f=33), registered on first use.
		Account Persona()
		{
			var ai = accounts.Find(x => x.Ai);
			if (ai == null) { ai = NewAccount("Star League AI", null); ai.Ai = true; }
			return ai;
		}

		// A ship for the AI persona, grown from the default ship until it weighs at least as much as the player's.
		Ship AiShip(Ship like)
		{
			var s = new Ship();
			s.Id = ++seq;
			s.Name = "Drone " + s.Id;
			s.SlotIndex = 0;
			s.HullIndex = like.HullIndex;
			string[] keys = { "Laser", "Cannon", "Missile", "HullIntegrity", "Shield", "Armour", "PD" };
			for (int i = 0; s.Weight < like.Weight; i++) s.AllData[keys[i % keys.Length]] = S(int.Parse((string)s.AllData[keys[i % keys.Length]]) + 1);
			return s;
		}

		Game NewGame(int type, Account a0, Ship s0, Account a1, Ship s1)
		{
			var g = new Game { Id = ++seq, Type = type, Map = rnd.Next(0, 8) };
			g.A[0] = a0; g.S[0] = s0; g.A[1] = a1; g.S[1] = s1;
			games.Add(g);
			return g;
		}

		Ship Own(Account a, int id) { return a.P.Ships.FirstOrDefault(s => s != null && s.Id == id); }
		Game Active(Ship s) { return games.Find(g => !g.Finished && (g.S[0] == s || g.S[1] == s)); }
		static D Public(Account a) { var d = new D(a.P.AllData); d.Remove("SessionKey"); return d; }
		static string Date(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

		// Whether the game waits for this side's next plan or end state.
		static bool Waits(Game g, int s)
		{
			if (g.Rounds.Count == 0) return true;
			var r = g.Rounds[g.Rounds.Count - 1];
			if (r.Plan[s] == null) return true;
			if (r.Plan[1 - s] == null) return false;
			if (g.Rounds.Count == 1 || r.State[s] == null) return true;
			return r.State[1 - s] != null;
		}

		// f=0/1/2/6: plans and end states per round and side; pid2 submits for the AI persona of a Star League AI game.
		(int, bool, D) Battle(Account a, int f, D p)
		{
			var g = games.Find(x => x.Id == I(p, "gid"));
			int side = g == null ? -1 : g.Side(a);
			if (side < 0) return Fail();
			if (p.ContainsKey("pid2"))
			{
				if (g.Type != 2 || S(p, "pid2") != S(g.A[1 - side].P.Id)) return Fail();
				side = 1 - side;
			}
			if (g.Finished) return Ok(Ends(g, g.Rounds[g.Rounds.Count - 1], g.A[side]));
			int n = I(p, "round");
			if (n < 0 || n > g.Rounds.Count || (n == g.Rounds.Count && (f == 0 || f == 1))) return Ok(new D());
			if (n == g.Rounds.Count) g.Rounds.Add(new Round());
			var r = g.Rounds[n];
			if (f == 6) r.Plan[side] = S(p, "data");
			if (f == 2)
			{
				r.Blob[side] = S(p, "data");
				r.State[side] = S(I(p, "state"));
				if (r.State.All(x => x != null) && r.State.Any(x => x != "0")) { Finish(g); return Ok(Ends(g, r, g.A[side])); }
			}
			if (f == 0 || f == 6)
			{
				var b = r.State.All(x => x != null) ? r.Blob : r.Plan;	// a finished round's ships as its combat left them (asked on a resume)
				return Ok(r.Plan.All(x => x != null) ? new D { { "pid1", S(g.A[0].P.Id) }, { "pid2", S(g.A[1].P.Id) }, { "ship1", b[0] }, { "ship2", b[1] } } : new D());
			}
			return Ok(r.State.All(x => x != null) ? Ends(g, r, g.A[side]) : new D());
		}

		// End states of a round; once the game is over, with the result keys (Star League for both sides, legacy for the asker).
		D Ends(Game g, Round r, Account asker)
		{
			var d = new D { { "pid1", S(g.A[0].P.Id) }, { "pid2", S(g.A[1].P.Id) }, { "ship1EndState", r.State[0] }, { "ship2EndState", r.State[1] } };
			if (!g.Finished) return d;
			var sl = SlTable();
			for (int s = 0; s < 2; s++)
			{
				int ur = sl.FindIndex(x => x.S == g.S[s]) + 1;
				d["jl_ur" + (s + 1)] = S(ur);
				d["jl_rating" + (s + 1)] = S(ShipStats(g.S[s], true, 1e5).Rating);
				d["jl_reward" + (s + 1)] = S(g.Reward[s]);
			}
			Ranks(asker, d);
			return d;
		}

		void Finish(Game g)
		{
			var r = g.Rounds[g.Rounds.Count - 1];
			int s0 = int.Parse(r.State[0]), s1 = int.Parse(r.State[1]);
			g.Winner = s0 == s1 ? -1 : s0 == 2 ? 1 : s1 == 2 ? 0 : s0 == 1 ? 1 : 0;
			g.Cause = r.State[g.Winner < 0 ? 0 : 1 - g.Winner] == "2" ? "0" : "1";
			g.Finished = true;
			g.End = DateTime.Now;
			finished.Add(g);
			challenges.RemoveAll(x => x.G == g);
			for (int s = 0; s < 2; s++)
			{
				g.Reward[s] = r.State[s] == "2" ? 0 : g.Winner < 0 ? 50 : g.Winner == s ? 100 : 25;	// a withdrawn side earns nothing
				var a = g.A[s];
				if (a.Ai) continue;
				a.Pending.Add(g);
				if (g.Type != 0) continue;
				var st = Tally(false, (x, i) => x.A[i] == a, 1e5);
				a.P.Rating = st.Rating;
				a.P.Points = st.Points;
				a.P.Wins = st.W;
				a.P.Draws = st.D;
				a.P.Losses = st.L;
			}
		}

		// Results of finished games (legacy or Star League) for the sides that match: win +10 rating, loss -10 (not below 0),
		// points 3 per win and 1 per draw; the rating counts every game, wins/draws/losses/points those of the last `days`.
		Stats Tally(bool sl, Func<Game, int, bool> who, double days)
		{
			var st = new Stats();
			var since = DateTime.Now.AddDays(-days);
			foreach (var g in finished)
			{
				if ((g.Type != 0) != sl) continue;
				for (int s = 0; s < 2; s++)
				{
					if (!who(g, s)) continue;
					int res = g.Winner < 0 ? 0 : g.Winner == s ? 1 : -1;
					st.Rating = Math.Max(0, st.Rating + 10 * res);
					if (g.End < since) continue;
					if (res > 0) st.W++; else if (res == 0) st.D++; else st.L++;
					st.Points += res > 0 ? 3 : res == 0 ? 1 : 0;
				}
			}
			return st;
		}

		Stats ShipStats(Ship ship, bool sl, double days) { return Tally(sl, (g, i) => g.S[i] == ship, days); }

		List<Row> PlayerTable(double days, bool byPoints)
		{
			return Sorted(accounts.Where(a => !a.Ai).Select(a => new Row { A = a, St = Tally(false, (g, i) => g.A[i] == a, days) }), byPoints);
		}

		static List<Row> Sorted(IEnumerable<Row> rows, bool byPoints)
		{
			return rows.OrderByDescending(x => byPoints ? x.St.Points : x.St.Rating).ThenByDescending(x => x.St.W).ThenBy(x => x.A.P.Id).ToList();
		}

		// The Star League table: players' ships that played Star League games, best rating first.
		List<Row> SlTable()
		{
			return Sorted(accounts.Where(a => !a.Ai).SelectMany(a => a.P.Ships.Where(s => s != null).Select(s => new Row { A = a, S = s, St = ShipStats(s, true, 1e5) })).Where(x => x.St.W + x.St.D + x.St.L > 0), false);
		}

		// Legacy ranks and points of a player: all-time/weekly/daily by points, and by rating.
		void Ranks(Account a, D d)
		{
			d["rating"] = S(Tally(false, (g, i) => g.A[i] == a, 1e5).Rating);
			d["ratingrank"] = S(PlayerTable(1e5, false).FindIndex(x => x.A == a) + 1);
			string[] r = { "atr", "lwr", "ldr" }, pt = { "atp", "lwp", "ldp" };
			double[] days = { 1e5, 7, 1 };
			for (int i = 0; i < 3; i++)
			{
				var t = PlayerTable(days[i], true);
				int k = t.FindIndex(x => x.A == a);
				d[r[i]] = S(k + 1);
				d[pt[i]] = S(k < 0 ? 0 : t[k].St.Points);
			}
		}

		// Weight class 0..5 (the league filters), from the game's own thresholds.
		static int Class(int w)
		{
			return new[] { Utilities.DestroyerWeight, Utilities.CruiserWeight, Utilities.HeavyCruiserWeight, Utilities.BattleshipWeight, Utilities.DreadnoughtWeight }.Count(t => w >= t);
		}

		// A new game for one side (game) or a game in progress (game_resume), as that side sees it.
		D View(Game g, int side, bool resume)
		{
			g.Told[side] = true;
			var o = g.A[1 - side];
			var d = new D { { resume ? "game_resume" : "game", S(g.Id) }, { "game_type", S(g.Type) }, { "map", S(g.Map) }, { "pid1", S(g.A[0].P.Id) }, { "pid2", S(g.A[1].P.Id) }, { "ship", new D(g.S[1 - side].AllData) }, { "player", Public(o) } };
			Ranks(o, d);
			var sl = SlTable();
			d["jl_ur"] = S(sl.FindIndex(x => x.S == g.S[1 - side]) + 1);
			d["jl_rating"] = S(ShipStats(g.S[1 - side], true, 1e5).Rating);
			for (int i = 0; resume && i < g.Rounds.Count; i++)
			{
				var r = g.Rounds[i];
				var next = i + 1 < g.Rounds.Count ? g.Rounds[i + 1].Plan : new string[2];
				var rd = new D();
				for (int s = 0; s < 2; s++)
				{
					// a side's last ship is the one its last finished round's combat left (the earlier rounds keep their plans for the combat log)
					if (r.Plan[s] != null) rd["ship" + (s + 1)] = r.State.All(x => x != null) && next[s] == null ? r.Blob[s] : r.Plan[s];
					if (r.State[s] != null) rd["ship" + (s + 1) + "EndState"] = r.State[s];
				}
				d["round_" + i] = rd;
			}
			return d;
		}

		// f=11: finished games of the caller, newest first; s..e are 1-based positions, keys game<position-s>.
		(int, bool, D) History(Account a, int s, int e)
		{
			var mine = finished.Where(g => g.Side(a) >= 0).Reverse().ToList();
			var st = Tally(false, (g, i) => g.A[i] == a, 1e5);
			var sl = Tally(true, (g, i) => g.A[i] == a, 1e5);
			var d = new D { { "w", S(st.W + sl.W) }, { "d", S(st.D + sl.D) }, { "l", S(st.L + sl.L) } };
			for (int k = Math.Max(s, 1); k <= Math.Min(e, mine.Count); k++)
			{
				var g = mine[k - 1];
				var row = new D { { "winCause", g.Cause }, { "end", Date(g.End) } };
				if (g.Winner >= 0) row["winnerId"] = S(g.A[g.Winner].P.Id);
				for (int i = 0; i < 2; i++)
				{
					string n = S(i + 1);
					row["Username" + n] = g.A[i].P.Username;
					row["Ship" + n] = g.S[i].Name;
					row["ProfilePicture" + n] = S(g.A[i].P.ProfilePicture);
					row["UseFacebookProfilePicture" + n] = g.A[i].P.UseFacebookProfilePicture ? "1" : "0";
					row["FacebookId" + n] = g.A[i].P.FacebookId;
				}
				d["game" + (k - s)] = row;
			}
			return Ok(d);
		}

		// f=12: legacy leagues of players or of ships (weight-class keys "0".."5"), all time / last 7 days / last day.
		(int, bool, D) Leagues(Account a, D p)
		{
			string cat = S(p, "cat");
			double days = cat == "Live Weekly" ? 7 : cat == "Live Daily" ? 1 : 1e5;
			bool byPoints = S(p, "order") == "points", ships = S(p, "con") == "ships";
			List<Row> rows = ships
				? Sorted(accounts.Where(x => !x.Ai).SelectMany(x => x.P.Ships.Where(s => s != null && S(p, S(Class(s.Weight))) == "1").Select(s => new Row { A = x, S = s, St = ShipStats(s, false, days) })), byPoints)
				: PlayerTable(days, byPoints);
			var d = new D();
			int from = Math.Max(I(p, "s"), 1), to = Math.Min(I(p, "e"), rows.Count);
			for (int k = 0; k < rows.Count; k++)
			{
				var x = rows[k];
				if ((k + 1 < from || k + 1 > to) && (ships || x.A != a)) continue;
				var row = Public(x.A);
				row["Rank"] = S(k + 1);
				row["Rating"] = S(x.St.Rating);
				row["Points"] = S(x.St.Points);
				row["Wins"] = S(x.St.W);
				row["Draws"] = S(x.St.D);
				row["Losses"] = S(x.St.L);
				if (ships) row["ShipName"] = x.S.Name;
				d[S(k + 1)] = row;
			}
			return Ok(d);
		}
	}
}
