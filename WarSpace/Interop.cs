/*
 * A background thread keeps one TCP connection to the server, retries every second after a
 * failure, and queues each decoded frame under a lock. On the main thread, Update drains that
 * queue and matches replies to requests by wire id. It then notices a lost or new connection; a
 * new one gets every unanswered request written again in order, with fresh ids. Requests made
 * while offline wait in the unanswered list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The client of the game server: one TCP connection, requests answered by id, replies raised on the main thread.
/// </summary>
public class Interop : MonoBehaviour
{
	public enum OperationCodes
	{
		Runtime
	}
	
	public static Interop Instance;
	public static string Version = "1.0";
	
	public string ServerHost = "127.0.0.1";
	public int ServerPort = 5055;
	
	/// <summary>
	/// Set each time a lost connection comes back.
	/// </summary>
	public DateTime lastConnectionRestoreTime;
	
	public event Action OnConnectionIssueBegin;
	public event Action OnConnectionIssueEnd;
	public event Action OnVersionMismatch;
	public event Action OnLoggedInElsewhere;
	
	/// <summary>
	/// One decoded frame. Id 0 marks a push from the server rather than a reply.
	/// </summary>
	class Message
	{
		public int Id;
		public int Code;
		public bool Ok;
		public Dictionary<string, object> Data;
	}
	
	// shared with the network thread
	readonly object sync = new object();
	readonly Queue<Message> incoming = new Queue<Message>();
	TcpClient connectedClient;
	volatile bool running;
	/// <summary>
	/// The loop runs only while this is its own thread, so a thread from an earlier Connect quits
	/// after a Disconnect followed by a Connect.
	/// </summary>
	volatile Thread networkThread;
	
	// main thread only
	TcpClient liveClient;
	bool connectionIssue;
	int lastId;
	readonly List<Request> unanswered = new List<Request>();
	/// <summary>
	/// Maps wire id to request for the current connection only, and is cleared when a new
	/// connection is adopted.
	/// </summary>
	readonly Dictionary<int, Request> sent = new Dictionary<int, Request>();
	
	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad( gameObject );
	}
	
	void OnDestroy()
	{
		Disconnect();
	}
	
	public void Connect()
	{
		if( running )
			return;
		
		running = true;
		networkThread = new Thread( NetworkLoop );
		networkThread.IsBackground = true;
		networkThread.Start();
	}
	
	public void Disconnect()
	{
		running = false;
		liveClient = null;
		
		TcpClient client;
		lock( sync )
		{
			client = connectedClient;
			connectedClient = null;
		}
		
		if( client != null )
			client.Close();
	}
	
	// Requests sent and not answered yet
	public int PendingRequests
	{
		get { return unanswered.Count; }
	}
	
	public Request SendRequest( Dictionary<string, object> data, OperationCodes code )
	{
		Request request = new Request( data, code );
		unanswered.Add( request );
		
		// While offline the request only waits, and Update writes it once a connection shows.
		if( liveClient != null )
			Write( request );
		
		return request;
	}
	
	public Request Login( string user, string password )
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add( "f", "9" );
		data.Add( "user", user );
		data.Add( "password", password );
		
		Request request = SendRequest( data, OperationCodes.Runtime );
		request.OnComplete += OnLoginComplete;
		return request;
	}
	
	void OnLoginComplete()
	{
		Request request = Request.current;
		request.OnComplete -= OnLoginComplete;
		
		if( !request.successful )
		{
			// A failed login with return code 2 reports a version mismatch, like the server's push
			// code 2.
			if( request.ReturnCode == 2 && OnVersionMismatch != null )
				OnVersionMismatch();
			return;
		}
		
		if( Player.Local == null )
			Player.Local = new Player();
		
		Utilities.SyncData( Player.Local, request.Response[ "player" ] as Dictionary<string, object> );
		
		Player.Local.Ships = new Ship[3];
		Dictionary<string, object> ships = request.Response[ "ships" ] as Dictionary<string, object>;
		if( ships != null )
		{
			foreach( KeyValuePair<string, object> slot in ships )
			{
				Ship ship = new Ship();
				Utilities.SyncData( ship, slot.Value as Dictionary<string, object> );
				Player.Local.Ships[ int.Parse( slot.Key ) ] = ship;
			}
		}
	}
	
	void Update()
	{
		// Everything the old connection received is queued before a new connection shows here
		TcpClient client;
		lock( sync )
			client = connectedClient;
		
		Message message;
		while( ( message = NextMessage() ) != null )
		{
			// For pushes, code 1 raises OnLoggedInElsewhere and code 2 raises OnVersionMismatch;
			// other codes are dropped.
			if( message.Id == 0 )
			{
				if( message.Code == 1 && OnLoggedInElsewhere != null )
					OnLoggedInElsewhere();
				else if( message.Code == 2 && OnVersionMismatch != null )
					OnVersionMismatch();
				continue;
			}
			
			Request request;
			// An id not in sent, such as a reply to an id from before the last reconnect, is
			// dropped. Its request stays unanswered and is resent.
			if( !sent.TryGetValue( message.Id, out request ) )
				continue;
			
			sent.Remove( message.Id );
			unanswered.Remove( request );
			request.Complete( message.Ok, message.Code, message.Data );
		}
		
		if( liveClient != null && liveClient != client )
		{
			liveClient = null;
			if( !connectionIssue )
			{
				connectionIssue = true;
				if( OnConnectionIssueBegin != null )
					OnConnectionIssueBegin();
			}
		}
		
		if( liveClient == null && client != null && running )
		{
			liveClient = client;
			// Ids from the old connection mean nothing now. For example, a request written as id 5
			// whose connection drops is rewritten as id 6, and a stray reply to 5 is ignored.
			sent.Clear();
			
			foreach( Request request in unanswered.ToArray() )
				Write( request );
			
			if( connectionIssue )
			{
				connectionIssue = false;
				lastConnectionRestoreTime = DateTime.Now;
				if( OnConnectionIssueEnd != null )
					OnConnectionIssueEnd();
			}
		}
	}
	
	Message NextMessage()
	{
		lock( sync )
			return incoming.Count > 0 ? incoming.Dequeue() : null;
	}
	
	void Write( Request request )
	{
		// Pre-increment makes the first id 1, which keeps 0 free for pushes.
		int id = ++lastId;
		sent[ id ] = request;
		
		// A copy, so the session fields are added afresh on each write without changing the
		// request's Parameters.
		Dictionary<string, object> data = new Dictionary<string, object>( request.Parameters );
		data[ "_uid" ] = Player.Local != null ? Player.Local.Id : 0;
		data[ "_key" ] = Player.Local != null ? Player.Local.SessionKey : 0;
		data[ "_ver" ] = Version;
		
		try
		{
			WriteMessage( liveClient.GetStream(), id, (int)request.OperationCode, true, data );
		}
		catch( Exception )
		{
			// the network thread sees the closed connection and reconnects; the request waits in unanswered
			liveClient.Close();
		}
	}
	
	void NetworkLoop()
	{
		while( running && networkThread == Thread.CurrentThread )
		{
			TcpClient client = new TcpClient();
			try
			{
				client.NoDelay = true;
				client.Connect( ServerHost, ServerPort );
			}
			catch( Exception )
			{
				client.Close();
				Thread.Sleep( 1000 );
				continue;
			}
			
			lock( sync )
			{
				// Rechecked under the lock so that publishing this client does not undo a
				// Disconnect or new Connect that ran while it was connecting.
				if( !running || networkThread != Thread.CurrentThread )
				{
					client.Close();
					return;
				}
				connectedClient = client;
			}
			
			try
			{
				int id, code;
				bool ok;
				Dictionary<string, object> data;
				Stream stream = client.GetStream();
				
				// A clean end of stream ends this loop; a read error ends it by exception instead,
				// and both get the same cleanup.
				while( ReadMessage( stream, out id, out code, out ok, out data ) )
				{
					Message message = new Message { Id = id, Code = code, Ok = ok, Data = data };
					lock( sync )
						incoming.Enqueue( message );
				}
			}
			catch( Exception )
			{
			}
			
			lock( sync )
			{
				// Cleared only if it is still this client, since Disconnect may have taken it
				// already.
				if( connectedClient == client )
					connectedClient = null;
			}
			client.Close();
			
			if( running )
				Thread.Sleep( 1000 );
		}
	}
	
	#region Wire format
	
	// Frame: int32 length of the rest, int32 id, int32 code, bool ok, value.
	// Value: byte tag 0 null, 1 string, 2 dictionary (int32 count, key + value each), 3 list (int32 count, values).
	public static void WriteMessage( Stream stream, int id, int code, bool ok, Dictionary<string, object> data )
	{
		MemoryStream body = new MemoryStream();
		BinaryWriter writer = new BinaryWriter( body );
		
		// A placeholder length, overwritten once the body size is known, that excludes its own
		// four bytes. An empty dictionary gives id 4 + code 4 + ok 1 + tag 1 + count 4 = 14.
		writer.Write( 0 );
		writer.Write( id );
		writer.Write( code );
		writer.Write( ok );
		WriteValue( writer, data );
		
		writer.Seek( 0, SeekOrigin.Begin );
		writer.Write( (int)body.Length - 4 );
		writer.Flush();
		
		// GetBuffer can be longer than the data, so only Length bytes are sent.
		stream.Write( body.GetBuffer(), 0, (int)body.Length );
		stream.Flush();
	}
	
	public static bool ReadMessage( Stream stream, out int id, out int code, out bool ok, out Dictionary<string, object> data )
	{
		id = 0;
		code = 0;
		ok = false;
		data = null;
		
		byte[] header = new byte[4];
		if( !ReadExactly( stream, header ) )
			return false;
		
		byte[] body = new byte[ header[0] | header[1] << 8 | header[2] << 16 | header[3] << 24 ];
		if( !ReadExactly( stream, body ) )
			return false;
		
		BinaryReader reader = new BinaryReader( new MemoryStream( body ) );
		id = reader.ReadInt32();
		code = reader.ReadInt32();
		ok = reader.ReadBoolean();
		data = ReadValue( reader ) as Dictionary<string, object>;
		return true;
	}
	
	static bool ReadExactly( Stream stream, byte[] buffer )
	{
		int read = 0;
		while( read < buffer.Length )
		{
			int count = stream.Read( buffer, read, buffer.Length - read );
			// Read returns 0 at end of stream, when the connection closed mid-frame or between
			// frames.
			if( count <= 0 )
				return false;
			read += count;
		}
		return true;
	}
	
	static void WriteValue( BinaryWriter writer, object value )
	{
		if( value == null )
		{
			writer.Write( (byte)0 );
			return;
		}
		
		// Dictionaries are tested before lists, and keys are written as invariant strings.
		IDictionary dictionary = value as IDictionary;
		if( dictionary != null )
		{
			writer.Write( (byte)2 );
			writer.Write( dictionary.Count );
			foreach( DictionaryEntry entry in dictionary )
			{
				writer.Write( Convert.ToString( entry.Key, CultureInfo.InvariantCulture ) );
				WriteValue( writer, entry.Value );
			}
			return;
		}
		
		IList list = value as IList;
		if( list != null )
		{
			writer.Write( (byte)3 );
			writer.Write( list.Count );
			foreach( object item in list )
				WriteValue( writer, item );
			return;
		}
		
		writer.Write( (byte)1 );
		// Every scalar travels as a string: true as "1", and 1.5f as "1.5" in any locale, so
		// readers must parse values back.
		if( value is bool )
			writer.Write( (bool)value ? "1" : "0" );
		else
			writer.Write( Convert.ToString( value, CultureInfo.InvariantCulture ) );
	}
	
	static object ReadValue( BinaryReader reader )
	{
		switch( reader.ReadByte() )
		{
		case 1:
			return reader.ReadString();
		case 2:
			int entries = reader.ReadInt32();
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			for( int i = 0; i < entries; i++ )
			{
				string key = reader.ReadString();
				dictionary[ key ] = ReadValue( reader );
			}
			return dictionary;
		case 3:
			int items = reader.ReadInt32();
			List<object> list = new List<object>();
			for( int i = 0; i < items; i++ )
				list.Add( ReadValue( reader ) );
			return list;
		default:
			return null;
		}
	}
	
	#endregion
}
