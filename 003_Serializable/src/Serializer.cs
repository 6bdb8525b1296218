using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq.Expressions;
using ProtoBuf;
using ProtoBuf.Meta;
using Serializable;

[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE0079:Unnecessary suppression", Justification = "<Pending>")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE0300:Simplify collection initialization", Justification = "<Pending>")]									
public sealed class Serializer : TypeModel {						
	private static readonly Type[] knownTypes = new Type[] { typeof(Player) };
	protected override int GetKeyImpl(Type type) => Array.IndexOf(knownTypes, type);
	protected override void Serialize(int key, object value, ProtoWriter dest) {
		switch(key) {
			case 0: Write((Player)value, dest); return;
			default: return;
		}
	}
	protected override object Deserialize(int key, object value, ProtoReader source) {
		switch(key) {
			case 0: return Read((Player)value, source);
			default: return null;
		}
	}
	private static void Write(Player obj, ProtoWriter dest) {
		if(obj.GetType() != typeof(Player)) ThrowUnexpectedSubtype(typeof(Player), obj.GetType());
		int val = obj.SelectedShipIndex;
		if(val != 0) { ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteInt32(val, dest); }
		bool val2 = obj.GuidesEnabled;
		if(val2 != false) { ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val2, dest); }
		bool[] arr = obj.GuidePagesViewed;
		if(arr != null) {
			foreach(bool val3 in arr) {
				ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val3, dest);
			}
		}
		string val4 = obj.Password;
		if(val4 != null) { ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(val4, dest); }
		bool val5 = obj.HasDisabledAds;
		if(val5 != false) { ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val5, dest); }
		string val6 = obj.username;
		if(val6 != null) { ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(val6, dest); }
		string val7 = obj.HostAssigned;
		if(val7 != null) { ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(val7, dest); }
		string val8 = obj.PortAssigned;
		if(val8 != null) { ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.String, dest); ProtoWriter.WriteString(val8, dest); }
		bool val9 = obj.Music;
		if(val9 != false) { ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val9, dest); }
		bool val10 = obj.ShowAbilities;
		if(val10 != false) { ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val10, dest); }
		bool[] arr2 = obj.LevelsPlayed;
		if(arr2 != null) {
			foreach(bool val11 in arr2) {
				ProtoWriter.WriteFieldHeader(11, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val11, dest);
			}
		}
		int val12 = obj.BattlesLost;
		if(val12 != 0) { ProtoWriter.WriteFieldHeader(12, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteInt32(val12, dest); }
		int val13 = obj.BattlesPlayed;
		if(val13 != 0) { ProtoWriter.WriteFieldHeader(13, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteInt32(val13, dest); }
		bool val14 = obj.SoundEffects;
		if(val14 != false) { ProtoWriter.WriteFieldHeader(14, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val14, dest); }
		bool val15 = obj.StorePassword;
		if(val15 != false) { ProtoWriter.WriteFieldHeader(15, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val15, dest); }
		bool[] arr3 = obj.UsefulBools;
		if(arr3 != null) {
			foreach(bool val16 in arr3) {
				ProtoWriter.WriteFieldHeader(16, global::ProtoBuf.WireType.Variant, dest); ProtoWriter.WriteBoolean(val16, dest);
			}
		}
	}
	private static Player Read(Player value, ProtoReader source) {
		int num;
		while((num = source.ReadFieldHeader()) > 0) {
			switch(num) {
				case 1: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.SelectedShipIndex = source.ReadInt32(); break;
				}
				case 2: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.GuidesEnabled = source.ReadBoolean(); break;
				}
				case 3: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					Player obj = value;				
					bool[] oldArr = obj.GuidePagesViewed;
					List<bool> list;
					if(source.WireType != WireType.String) { list = new List<bool>(); list.Add(source.ReadBoolean()); while(source.TryReadFieldHeader(3)) { list.Add(source.ReadBoolean()); } }
					else {
						SubItemToken subItemToken = ProtoReader.StartSubItem(source);
						list = new List<bool>();
						while (ProtoReader.HasSubValue(WireType.Variant, source)) { list.Add(source.ReadBoolean()); }
						ProtoReader.EndSubItem(subItemToken, source);
					}
					int oldLen = oldArr == null ? 0 : oldArr.Length;
					bool[] newArr = new bool[oldLen + list.Count];
					if(oldLen != 0) oldArr.CopyTo(newArr, 0);
					list.CopyTo(newArr, oldLen);				
					bool[] val17 = newArr;				
					if(val17 != null) { obj.GuidePagesViewed = val17; }					
					break;
				}					
				case 4: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					Player obj1 = value;
					string val18 = source.ReadString();
					if(val18 != null) { obj1.Password = val18; }
					break;
				}
				case 5: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					value.HasDisabledAds = source.ReadBoolean(); break;
				}
				case 6: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					Player obj2 = value;
					string val19 = source.ReadString();
					if(val19 != null) { obj2.username = val19; }
					break;
				}
				case 7: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					Player obj3 = value;
					string val20 = source.ReadString();
					if(val20 != null) { obj3.HostAssigned = val20; }
					break;
				}
				case 8: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					Player obj4 = value;
					string val21 = source.ReadString();
					if(val21 != null) { obj4.PortAssigned = val21; }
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
					Player obj5 = value;				
					bool[] oldArr1 = obj5.LevelsPlayed;
					List<bool> list1;
					if(source.WireType != WireType.String) { list1 = new List<bool>(); list1.Add(source.ReadBoolean()); while(source.TryReadFieldHeader(11)) { list1.Add(source.ReadBoolean()); } }
					else {
						SubItemToken subItemToken1 = ProtoReader.StartSubItem(source);
						list1 = new List<bool>();
						while (ProtoReader.HasSubValue(WireType.Variant, source)) { list1.Add(source.ReadBoolean()); }
						ProtoReader.EndSubItem(subItemToken1, source);
					}
					int oldLen1 = oldArr1 == null ? 0 : oldArr1.Length;
					bool[] newArr1 = new bool[oldLen1 + list1.Count];
					if(oldLen1 != 0) oldArr1.CopyTo(newArr1, 0);
					list1.CopyTo(newArr1, oldLen1);				
					bool[] val22 = newArr1;				
					if(val22 != null) { obj5.LevelsPlayed = val22; }					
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
					Player obj6 = value;				
					bool[] oldArr2 = obj6.UsefulBools;
					List<bool> list2;
					if(source.WireType != WireType.String) { list2 = new List<bool>(); list2.Add(source.ReadBoolean()); while(source.TryReadFieldHeader(16)) { list2.Add(source.ReadBoolean()); } }
					else {
						SubItemToken subItemToken2 = ProtoReader.StartSubItem(source);
						list2 = new List<bool>();
						while (ProtoReader.HasSubValue(WireType.Variant, source)) { list2.Add(source.ReadBoolean()); }
						ProtoReader.EndSubItem(subItemToken2, source);
					}
					int oldLen2 = oldArr2 == null ? 0 : oldArr2.Length;
					bool[] newArr2 = new bool[oldLen2 + list2.Count];
					if(oldLen2 != 0) oldArr2.CopyTo(newArr2, 0);
					list2.CopyTo(newArr2, oldLen2);				
					bool[] val23 = newArr2;				
					if(val23 != null) { obj6.UsefulBools = val23; }					
					break;
				}					
				default: {
					if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
					source.SkipField(); break;
				}					
			}
		}
		if(value == null) { value = new Player(); ProtoReader.NoteObject(value, source); }
		return value;
	}
}
