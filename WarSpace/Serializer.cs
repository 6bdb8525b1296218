/*
 * Reads and writes Player objects in protobuf wire format by hand, as a TypeModel that knows
 * exactly one type. The base TypeModel asks GetKeyImpl for a type's key, then hands that key to
 * Serialize or Deserialize, which send key 0 to Write or Read. Write emits each Player member
 * under the tag declared on that member, skipping zeros, false values and nulls, and repeating the
 * tag for every array element. Read loops over field headers until the message ends, creating a
 * Player on first need and appending array data to whatever the instance already holds.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using Serializable;

[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE0079:Unnecessary suppression", Justification = "<Pending>")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE0300:Simplify collection initialization", Justification = "<Pending>")]									
public sealed class Serializer : TypeModel {						
	/// <summary>
	/// A type's position in this array is its key, so Player is key 0, which is the only case the
	/// switches below handle.
	/// </summary>
	private static readonly Type[] knownTypes = new Type[] { typeof(Player) };
	/// <summary>
	/// Array.IndexOf returns -1 for any type not listed, for example string, which tells the base
	/// model the type is unknown here.
	/// </summary>
	protected override int GetKeyImpl(Type type) => Array.IndexOf(knownTypes, type);
	protected override void Serialize(int key, object value, ProtoWriter dest) {
		switch(key) {
			case 0: Write((Player)value, dest); return;
			// Any key other than 0 writes nothing and raises no error.
			default: return;
		}
	}
	protected override object Deserialize(int key, object value, ProtoReader source) {
		switch(key) {
			case 0: return Read((Player)value, source);
			// Any key other than 0 yields null rather than an exception.
			default: return null;
		}
	}
	private static void Write(Player obj, ProtoWriter dest) {
		// Requires the exact type: a subclass goes to ThrowUnexpectedSubtype, because only
		// Player's own members would be written for it.
		if(obj.GetType() != typeof(Player)) ThrowUnexpectedSubtype(typeof(Player), obj.GetType());
		int selectedShipIndex = obj.SelectedShipIndex;
		// Zero is left out; a reader that never sees tag 1 keeps the field at its default 0, so
		// the value still comes back the same.
		if(selectedShipIndex != 0) { ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteInt32(selectedShipIndex, dest); }
		bool guidesEnabled = obj.GuidesEnabled;
		if(guidesEnabled != false) { ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(guidesEnabled, dest); }
		bool[] guidePagesViewed = obj.GuidePagesViewed;
		// Arrays are written unpacked, one header per element, so {true, false, true} gives three
		// tag-3 entries including the false one. A null array and an empty array both write
		// nothing and both read back into a new Player as null.
		if(guidePagesViewed != null) {
			foreach(bool item in guidePagesViewed) {
				ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(item, dest);
			}
		}
		string password = obj.Password;
		// Strings go out length-delimited; only null is skipped, so an empty string is still
		// written and read back as empty.
		if(password != null) { ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(password, dest); }
		bool hasDisabledAds = obj.HasDisabledAds;
		if(hasDisabledAds != false) { ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(hasDisabledAds, dest); }
		string username = obj.username;
		if(username != null) { ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(username, dest); }
		string hostAssigned = obj.HostAssigned;
		if(hostAssigned != null) { ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(hostAssigned, dest); }
		string portAssigned = obj.PortAssigned;
		if(portAssigned != null) { ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(portAssigned, dest); }
		bool music = obj.Music;
		if(music != false) { ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(music, dest); }
		bool showAbilities = obj.ShowAbilities;
		if(showAbilities != false) { ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(showAbilities, dest); }
		bool[] levelsPlayed = obj.LevelsPlayed;
		if(levelsPlayed != null) {
			foreach(bool item in levelsPlayed) {
				// Same unpacked, one-header-per-element form as tag 3, here under tag 11.
				ProtoWriter.WriteFieldHeader(11, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(item, dest);
			}
		}
		int battlesLost = obj.BattlesLost;
		if(battlesLost != 0) { ProtoWriter.WriteFieldHeader(12, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteInt32(battlesLost, dest); }
		int battlesPlayed = obj.BattlesPlayed;
		if(battlesPlayed != 0) { ProtoWriter.WriteFieldHeader(13, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteInt32(battlesPlayed, dest); }
		bool soundEffects = obj.SoundEffects;
		if(soundEffects != false) { ProtoWriter.WriteFieldHeader(14, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(soundEffects, dest); }
		bool storePassword = obj.StorePassword;
		if(storePassword != false) { ProtoWriter.WriteFieldHeader(15, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(storePassword, dest); }
		bool[] usefulBools = obj.UsefulBools;
		if(usefulBools != null) {
			foreach(bool item in usefulBools) {
				// Same unpacked form under tag 16.
				ProtoWriter.WriteFieldHeader(16, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(item, dest);
			}
		}
	}
	/// <summary>
	/// value may be an existing Player to merge into, or null; members whose tags are absent from
	/// the stream keep their current values.
	/// </summary>
	private static Player Read(Player value, ProtoReader source) {
		int num;
		// ReadFieldHeader returns 0 once the message or stream ends, which stops the loop.
		while((num = source.ReadFieldHeader()) > 0) {
			switch(num) {
				case 1: {
					// Each case creates the Player lazily and reports it to the reader with
					// NoteObject before any member is set.
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.SelectedShipIndex = source.ReadInt32(); break;
				}
				case 2: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.GuidesEnabled = source.ReadBoolean(); break;
				}
				case 3: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					bool[] oldArr = value.GuidePagesViewed;
					List<bool> list;
					// Both encodings are accepted: a single varint followed by any directly
					// repeated tag-3 entries, since TryReadFieldHeader consumes a header only when
					// it is 3, or a packed length-delimited block of varints.
					if(source.WireType != WireType.String) { list = new List<bool>(); list.Add(source.ReadBoolean()); while(source.TryReadFieldHeader(3)) { list.Add(source.ReadBoolean()); } }
					else {
						SubItemToken subItemToken = ProtoReader.StartSubItem(source);
						list = new List<bool>();
						while (ProtoReader.HasSubValue(WireType.Variant, source)) { list.Add(source.ReadBoolean()); }
						ProtoReader.EndSubItem(subItemToken, source);
					}
					// Appends rather than replaces: an object already holding [true] that reads
					// [false, true] ends with [true, false, true], which also joins tag-3 runs
					// split by other fields.
					int oldLen = oldArr == null ? 0 : oldArr.Length;
					bool[] newArr = new bool[oldLen + list.Count];
					if(oldLen != 0) oldArr.CopyTo(newArr, 0);
					list.CopyTo(newArr, oldLen);				
					value.GuidePagesViewed = newArr;
					break;
				}					
				case 4: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					string password = source.ReadString();
					// The existing Password is overwritten only when ReadString returns a non-null
					// string.
					if(password != null) { value.Password = password; }
					break;
				}
				case 5: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.HasDisabledAds = source.ReadBoolean(); break;
				}
				case 6: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					string username = source.ReadString();
					if(username != null) { value.username = username; }
					break;
				}
				case 7: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					string hostAssigned = source.ReadString();
					if(hostAssigned != null) { value.HostAssigned = hostAssigned; }
					break;
				}
				case 8: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					string portAssigned = source.ReadString();
					if(portAssigned != null) { value.PortAssigned = portAssigned; }
					break;
				}
				case 9: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.Music = source.ReadBoolean(); break;
				}
				case 10: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.ShowAbilities = source.ReadBoolean(); break;
				}
				case 11: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					bool[] oldArr = value.LevelsPlayed;
					List<bool> list;
					// Same two-encoding read as tag 3, keyed on tag 11.
					if(source.WireType != WireType.String) { list = new List<bool>(); list.Add(source.ReadBoolean()); while(source.TryReadFieldHeader(11)) { list.Add(source.ReadBoolean()); } }
					else {
						SubItemToken subItemToken = ProtoReader.StartSubItem(source);
						list = new List<bool>();
						while (ProtoReader.HasSubValue(WireType.Variant, source)) { list.Add(source.ReadBoolean()); }
						ProtoReader.EndSubItem(subItemToken, source);
					}
					// Appends to any existing LevelsPlayed, as for tag 3.
					int oldLen = oldArr == null ? 0 : oldArr.Length;
					bool[] newArr = new bool[oldLen + list.Count];
					if(oldLen != 0) oldArr.CopyTo(newArr, 0);
					list.CopyTo(newArr, oldLen);				
					value.LevelsPlayed = newArr;
					break;
				}					
				case 12: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.BattlesLost = source.ReadInt32(); break;
				}
				case 13: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.BattlesPlayed = source.ReadInt32(); break;
				}
				case 14: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.SoundEffects = source.ReadBoolean(); break;
				}
				case 15: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.StorePassword = source.ReadBoolean(); break;
				}
				case 16: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					bool[] oldArr = value.UsefulBools;
					List<bool> list;
					// Same two-encoding read as tag 3, keyed on tag 16.
					if(source.WireType != WireType.String) { list = new List<bool>(); list.Add(source.ReadBoolean()); while(source.TryReadFieldHeader(16)) { list.Add(source.ReadBoolean()); } }
					else {
						SubItemToken subItemToken = ProtoReader.StartSubItem(source);
						list = new List<bool>();
						while (ProtoReader.HasSubValue(WireType.Variant, source)) { list.Add(source.ReadBoolean()); }
						ProtoReader.EndSubItem(subItemToken, source);
					}
					// Appends to any existing UsefulBools, as for tag 3.
					int oldLen = oldArr == null ? 0 : oldArr.Length;
					bool[] newArr = new bool[oldLen + list.Count];
					if(oldLen != 0) oldArr.CopyTo(newArr, 0);
					list.CopyTo(newArr, oldLen);				
					value.UsefulBools = newArr;
					break;
				}					
				// Unrecognised tags still create the Player; SkipField then drops the value, so
				// streams with extra tags load without those fields.
				default: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					source.SkipField(); break;
				}					
			}
		}
		// An empty stream gives a fresh Player with defaults, every flag false and every array and
		// string null, instead of returning null.
		if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
		return value;
	}
}
