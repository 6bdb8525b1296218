/*
 * Static helpers shared across the game: ship weight classes, display texts, movement checks
 * against the arena's obstacles, a component search that includes inactive children, copying
 * server data into players and ships, sending parameter updates through Interop, and saving the
 * local player to disk. The weight thresholds and SaveFolder are public mutable statics that every
 * later call reads. VerifyLocalData is meant to run on Player.Local after loading, so that the
 * array lengths other code indexes are in place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public static class Utilities
{
	#region Weight classes
	
	// Ships below FrigateWeight are Corvettes (no abilities yet); "_up" hulls are used from DreadnoughtWeight
	public static int FrigateWeight			= 20;
	public static int DestroyerWeight		= 30;
	public static int CruiserWeight			= 40;
	public static int HeavyCruiserWeight	= 60;
	public static int BattleshipWeight		= 80;
	public static int DreadnoughtWeight		= 100;
	public static int MaximumWeight			= 150;
	
	/// <summary>
	/// Indexed by WeightClass, which gives 0 to 6, so this array needs seven entries; the
	/// unnumbered short-name array below needs seven as well.
	/// </summary>
	static readonly string[] classNames			= { "Corvette", "Frigate", "Destroyer", "Cruiser", "Heavy Cruiser", "Battleship", "Dreadnought" };
	// the Star League's weight classes (xl, l, m, h, xh, xxh): Corvettes sail with the Frigates
	static readonly string[] classShortNames	= { "XL", "XL", "L", "M", "H", "XH", "XXH" };
	
	/// <summary>
	/// A new array is built on each read, so changes to the threshold fields apply at once. The
	/// thresholds must stay in ascending order for a count of reached thresholds to mean a class.
	/// </summary>
	static int[] ClassWeights
	{
		get { return new int[] { FrigateWeight, DestroyerWeight, CruiserWeight, HeavyCruiserWeight, BattleshipWeight, DreadnoughtWeight }; }
	}
	
	/// <summary>
	/// Counts the thresholds the weight reaches. For example, 45 reaches 20, 30 and 40, giving 3
	/// (Cruiser, "M"); 19 or any negative weight gives 0 (Corvette); 100 and above give 6.
	/// </summary>
	static int WeightClass( int weight )
	{
		int weightClass = 0;
		foreach( int classWeight in ClassWeights )
		{
			if( weight >= classWeight )
				weightClass++;
		}
		return weightClass;
	}
	
	public static string WeightToClass( int weight )
	{
		return classNames[ WeightClass( weight ) ];
	}
	
	public static string WeightToClassShort( int weight )
	{
		return classShortNames[ WeightClass( weight ) ];
	}
	
	/// <summary>
	/// The weight at which the next class starts. For 45 that is ClassWeights[3] = 60; for class 6
	/// there is no next threshold, so MaximumWeight (150) is returned.
	/// </summary>
	public static int NextWeight( int weight )
	{
		int weightClass = WeightClass( weight );
		return weightClass < ClassWeights.Length ? ClassWeights[ weightClass ] : MaximumWeight;
	}
	
	/// <summary>
	/// The first weight of the current class: 40 for 45, and 0 for a Corvette.
	/// </summary>
	public static int WeightBottom( int weight )
	{
		int weightClass = WeightClass( weight );
		return weightClass == 0 ? 0 : ClassWeights[ weightClass - 1 ];
	}
	
	/// <summary>
	/// The width of the current class. Examples: 45 gives 60 - 40 = 20, 10 gives 20 - 0 = 20, and
	/// 120 gives 150 - 100 = 50.
	/// </summary>
	public static int WeightStep( int weight )
	{
		return NextWeight( weight ) - WeightBottom( weight );
	}
	
	#endregion
	
	#region Texts
	
	static readonly string[] hullNames =
	{
		"REX 599", "REX 642", "REX 68", "REX 9088", "REX 185",
		"TDC Tranche 1", "TDC Tranche 2", "TDC Tranche 4", "TDC Tranche 6", "TDC Tranche 9",
		"IP 'Viper'", "IP 'Cobra'", "IP 'Anaconda'", "IP 'Python'", "IP 'Mamba'"
	};
	
	static readonly string[] hullBlurbs =
	{
		"The first Rijenx model with duranium alloys throughout the hull: a respectable strength bonus.",
		"The recon version of the REX 599, trading hull strength for manoeuvrability.",
		"A significantly upgraded shield system for countering lasers.",
		"Significantly strong armour for countering cannon attacks.",
		"Larger point-defence ammo storage for countering missile attacks.",
		"Tachyon Defense Corporation's base model, with hull strength bonuses.",
		"Additional hull strength and boosted engine / thruster capabilities.",
		"Efficiencies in micro-construction allow for slightly more hull strength.",
		"A defense boost across all systems, great for Captains that anticipate attacks well.",
		"The top-of-the-range TDC model: hull, defense and engine / thruster improvements.",
		"All round performance boosts with an emphasis on basic hull integrity.",
		"Swaps a little hull strength for improved engine / thrusters and defensive systems.",
		"The sturdiest starship in the galaxy, with superb hull strength bonuses.",
		"For Captains who predict incoming damage: superb defensive system bonuses.",
		"The ultimate recon / attack combination with the best manoeuvrability in the galaxy."
	};
	
	public static string[] DefaultShipNames =
	{
		"Aurora", "Vindicator", "Nightfall", "Tempest", "Resolute", "Valkyrie", "Ironclad", "Starfury",
		"Defiant", "Nemesis", "Halcyon", "Perseverance", "Black Comet", "Solar Wind", "Warden", "Harbinger",
		"Dauntless", "Eclipse", "Vanguard", "Orion's Blade"
	};
	
	static readonly string[] tidbits =
	{
		"Shields absorb Laser damage.",
		"Armour deflects Cannon rounds.",
		"Point Defenses intercept incoming Missiles.",
		"Lasers fired through or from inside a Nebula lose power.",
		"Cannon fire through or from inside an Asteroid Field loses power.",
		"Missiles fired through or from inside a Gas Cloud lose power.",
		"Heavier ships hit harder but move and turn more slowly.",
		"Upgrading Engines and Thrusters widens your movement area.",
		"Beating a heavier opponent earns more Eonars.",
		"Abilities unlock as your ship gains weight: check the upgrade screen.",
		"A ship that withdraws from battle earns no Eonars."
	};
	
	/// <summary>
	/// hullIndex must be between 0 and 14; any other value throws IndexOutOfRangeException, as does
	/// ShipBlurb.
	/// </summary>
	public static string HullIndexName( int hullIndex )
	{
		return hullNames[ hullIndex ];
	}
	
	public static string ShipBlurb( int hullIndex )
	{
		return hullBlurbs[ hullIndex ];
	}
	
	// The hull's bonuses (Ship's bonus properties) as percentages of the base systems
	public static string ShipBonuses( int hullIndex )
	{
		// A fresh Ship carries the base system values, so each bonus is compared with the
		// unupgraded system of that hull.
		Ship ship = new Ship();
		ship.HullIndex = hullIndex;
		
		// Each fraction is a bonus divided by its base value; systems whose rounded percentage is
		// 0 or negative add nothing.
		string text = Bonus( "Hull Integrity", ship.HullBonus / ship.HullIntegrity )
			+ Bonus( "Shields", ship.ShieldBonus / ship.Shield )
			+ Bonus( "Armour", ship.ArmourBonus / ship.Armour )
			+ Bonus( "Point Defenses", ship.PointDefenseBonus / ship.PD )
			+ Bonus( "Engines", ship.EngineBonus / ship.MovementRadius )
			+ Bonus( "Thrusters", ship.ThrusterBonus / ship.RotationDegrees );
		
		// Each entry ends in a newline; only the last one is trimmed, so a hull with no bonus
		// gives an empty string.
		return text.TrimEnd( '\n' );
	}
	
	static string Bonus( string system, float fraction )
	{
		// Math.Round rounds halves to even, so 0.125 gives 12 and 0.135 gives 14. The result is
		// coloured with NGUI colour tags, for example "[AAFFAA]+15%[FFFFFF] Shields".
		int percent = (int)Math.Round( fraction * 100 );
		return percent > 0 ? "[AAFFAA]+" + percent + "%[FFFFFF] " + system + "\n" : string.Empty;
	}
	
	public static string RandomTidbit()
	{
		return tidbits[ UnityEngine.Random.Range( 0, tidbits.Length ) ];
	}
	
	/// <summary>
	/// Returns only the suffix. Examples: 11, 12, 13, 111 and 212 give "th"; 1, 21 and 101 give
	/// "st"; 22 gives "nd"; -3 gives "rd", because the absolute value is used.
	/// </summary>
	public static string Ordinal( int number )
	{
		int lastTwo = Math.Abs( number ) % 100;
		if( lastTwo >= 11 && lastTwo <= 13 )
			return "th";
		
		switch( lastTwo % 10 )
		{
		case 1: return "st";
		case 2: return "nd";
		case 3: return "rd";
		default: return "th";
		}
	}
	
	/// <summary>
	/// Seconds since 1970-01-01 UTC, shown in the device's local time zone.
	/// </summary>
	public static DateTime ConvertFromUnixTimestamp( int timestamp )
	{
		return new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddSeconds( timestamp ).ToLocalTime();
	}
	
	#endregion
	
	#region Movement and geometry
	
	public static float EffectiveMovementRadius( Ship ship )
	{
		return ship.MovementRadius + ship.EngineBonus;
	}
	
	public static float EffectiveRotation( Ship ship )
	{
		return ship.RotationDegrees + ship.ThrusterBonus;
	}
	
	// Inside the ship's movement area (the micro-jump's 2000 all round) and clear of obstacles.
	// A normal move may not cross an obstacle unless the ship starts inside one, as Battle_MovementArea allows.
	public static bool IsMovementValid( Battle_Ship ship, Vector3 target, bool microJump )
	{
		// A Battle_Ship without data is judged with the default Ship's radius and rotation.
		Ship data = ship.ShipData == null ? new Ship() : ship.ShipData;
		Vector3 move = target - ship.transform.position;
		
		if( move.magnitude > ( microJump ? 2000f : EffectiveMovementRadius( data ) ) )
			return false;
		
		// The move must lie within half the rotation on either side of the ship's facing. For
		// example, with 90 degrees of rotation it may turn at most 45 degrees left or right. A
		// micro-jump may go in any direction.
		if( !microJump && Vector3.Angle( ship.transform.forward, move ) > EffectiveRotation( data ) * 0.5f )
			return false;
		
		// With no arena there are no obstacles to test, so a move within range and angle passes.
		if( Battle_Arena.Instance == null )
			return true;
		
		List<GameObject> obstacles = Battle_Arena.Instance.obstacles;
		if( !microJump )
		{
			foreach( GameObject obstacle in obstacles )
			{
				if( obstacle != null && IsInsideSimple( obstacle.GetComponent<Collider>(), ship.transform.position ) )
					return true;
			}
		}
		
		// Samples the path about every 25 units, from the target back toward the start; the start
		// point itself is never tested. For a 100-unit move, steps = 4, so the points at fractions
		// 0, 0.2, 0.4, 0.6 and 0.8 of the move back from the target are tested (100, 80, 60, 40
		// and 20 units out). A micro-jump tests only its target.
		int steps = microJump ? 0 : (int)( move.magnitude / 25f );
		foreach( GameObject obstacle in obstacles )
		{
			if( obstacle == null )
				continue;
			
			Collider collider = obstacle.GetComponent<Collider>();
			for( int i = 0; i <= steps; i++ )
			{
				// An obstacle without a BoxCollider never blocks, because IsInsideSimple returns
				// false for it.
				if( IsInsideSimple( collider, target - move * ( i / (float)( steps + 1 ) ) ) )
					return false;
			}
		}
		
		return true;
	}
	
	// Obstacles are box colliders turned about Y only: test the point against the box's outline on the XZ plane
	public static bool IsInsideSimple( Collider collider, Vector3 point )
	{
		BoxCollider box = collider as BoxCollider;
		if( box == null )
			return false;
		
		Transform t = box.transform;
		// Rotating by the box's negative Y angle puts the offset into the box's frame. Height is
		// never compared, so a point above or below the box still counts as inside.
		Vector3 local = Quaternion.Euler( 0, -t.rotation.eulerAngles.y, 0 ) * ( point - t.position );
		
		// Dividing by the box's own localScale turns world units into collider units; the scale of
		// any parent is not applied.
		return Mathf.Abs( local.x / t.localScale.x - box.center.x ) <= box.size.x * 0.5f
			&& Mathf.Abs( local.z / t.localScale.z - box.center.z ) <= box.size.z * 0.5f;
	}
	
	// A random point on the surface of the box, relative to the box's position, in world orientation
	public static Vector3 RandomPointOnBoxCollider( BoxCollider box )
	{
		// Starts at a random point inside the box, then moves it onto one face along the chosen
		// axis.
		Vector3 half = box.size * 0.5f;
		Vector3 point = new Vector3( UnityEngine.Random.Range( -half.x, half.x ), UnityEngine.Random.Range( -half.y, half.y ), UnityEngine.Random.Range( -half.z, half.z ) );
		float side = UnityEngine.Random.Range( 0, 2 ) == 0 ? -1f : 1f;
		
		// Each of the six faces is equally likely whatever its area, so points gather on the
		// smaller faces.
		switch( UnityEngine.Random.Range( 0, 3 ) )
		{
		case 0: point.x = half.x * side; break;
		case 1: point.y = half.y * side; break;
		default: point.z = half.z * side; break;
		}
		
		point = point + box.center;
		Vector3 scale = box.transform.localScale;
		// The box's transform position is not added; callers add it to get a world point.
		return box.transform.rotation * new Vector3( point.x * scale.x, point.y * scale.y, point.z * scale.z );
	}
	
	#endregion
	
	#region Objects
	
	public static UnityEngine.Object GetObject( string path )
	{
		return Resources.Load( path );
	}
	
	// Unlike Component.GetComponentInChildren, inactive children are searched too
	public static T GetComponentInChildren<T>( GameObject go ) where T : Component
	{
		// Searches depth first: the object itself, then each child's whole subtree in child order.
		// GetComponent is used at each level, so inactive objects are searched too. Returns null
		// if nothing matches.
		T component = go.GetComponent<T>();
		if( component != null )
			return component;
		
		for( int i = 0; i < go.transform.childCount; i++ )
		{
			component = GetComponentInChildren<T>( go.transform.GetChild( i ).gameObject );
			if( component != null )
				return component;
		}
		
		return null;
	}
	
	#endregion
	
	#region Server data
	
	public static void SyncData( Player player, Dictionary<string, object> data )
	{
		CopyData( player.AllData, data );
	}
	
	public static void SyncData( Ship ship, Dictionary<string, object> data )
	{
		CopyData( ship.AllData, data );
	}
	
	/// <summary>
	/// Keys in data overwrite the same keys in allData; other keys are kept. Values are stored as
	/// invariant-culture strings, so 1.5f becomes "1.5" in every locale. A null value stays null,
	/// and null data changes nothing.
	/// </summary>
	static void CopyData( Dictionary<string, object> allData, Dictionary<string, object> data )
	{
		if( data == null )
			return;
		
		foreach( KeyValuePair<string, object> entry in data )
			allData[ entry.Key ] = entry.Value == null ? null : Convert.ToString( entry.Value, CultureInfo.InvariantCulture );
	}
	
	/// <summary>
	/// Without an Interop instance the update is dropped and never sent.
	/// </summary>
	public static void SyncParameter( object target, string name, object value )
	{
		if( Interop.Instance != null )
			SyncParameterReliable( target, name, value );
	}
	
	// f=4: the server stores the value on the caller's own player or ship, identified by its Id
	public static Request SyncParameterReliable( object target, string name, object value )
	{
		// The target must be a Player or a Ship: any other type fails the cast on the Ship branch.
		// Interop.Instance must exist.
		Player player = target as Player;
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add( "f", "4" );
		data.Add( "target", player != null ? "player" : "ship" );
		data.Add( "id", player != null ? player.Id : ( (Ship)target ).Id );
		data.Add( "name", name );
		data.Add( "value", Convert.ToString( value, CultureInfo.InvariantCulture ) );
		
		// The Request is returned so the caller can attach OnComplete to read the server's answer.
		return Interop.Instance.SendRequest( data, Interop.OperationCodes.Runtime );
	}
	
	#endregion
	
	#region Local state
	
	public static string SaveFolder = ".";
	
	/// <summary>
	/// Creates SaveFolder if needed and replaces any existing &lt;key&gt;.dat file.
	/// </summary>
	public static void SaveState( Player player, string key )
	{
		Directory.CreateDirectory( SaveFolder );
		using( FileStream stream = File.Create( Path.Combine( SaveFolder, key + ".dat" ) ) )
			new Serializer().Serialize( stream, player );
	}
	
	/// <summary>
	/// When no save file exists, a new default Player is returned instead of failing.
	/// </summary>
	public static Player LoadState( string key )
	{
		string path = Path.Combine( SaveFolder, key + ".dat" );
		if( !File.Exists( path ) )
			return new Player();
		
		using( FileStream stream = File.OpenRead( path ) )
			return (Player)new Serializer().Deserialize( stream, new Player(), typeof( Player ) );
	}
	
	// The arrays of the local player the code indexes, at the lengths it indexes them with
	public static void VerifyLocalData()
	{
		// Each array is grown to at least the length the code indexes, for example Ships to the
		// three shipyard slots.
		Player player = Player.Local;
		player.UsefulBools		= Resize( player.UsefulBools, (int)Player.UsefulBooleans.Count );
		player.GuidePagesViewed	= Resize( player.GuidePagesViewed, 25 );
		player.LevelsPlayed		= Resize( player.LevelsPlayed, 9 );
		player.Ships			= Resize( player.Ships, 3 );
	}
	
	/// <summary>
	/// Never shrinks and keeps existing entries in place; new entries hold the type's default. For
	/// example, a one-ship array becomes { ship, null, null }, and a null array becomes all
	/// defaults.
	/// </summary>
	static T[] Resize<T>( T[] array, int length )
	{
		if( array != null && array.Length >= length )
			return array;
		
		T[] resized = new T[ length ];
		if( array != null )
			array.CopyTo( resized, 0 );
		return resized;
	}
	
	public static void Logout()
	{
		// The state is saved before disconnecting and quitting, so the local player is on disk
		// before the application exits; Application.Quit does nothing in the Unity editor.
		SaveState( Player.Local, "local" );
		
		if( Interop.Instance != null )
			Interop.Instance.Disconnect();
		
		Application.Quit();
	}
	
	#endregion
}
