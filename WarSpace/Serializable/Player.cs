/*
 * A protobuf-net contract holding one player's ship choice, guide and audio toggles, account and
 * server strings, battle counts and three bool arrays. Each ProtoMember number fixes that member's
 * wire tag, so renumbering makes earlier saved data read into the wrong members.
 */
using System;
using ProtoBuf;

namespace Serializable
{
	[ProtoContract]
	public class Player
	{
		[ProtoMember(1)]
		public int SelectedShipIndex;

		[ProtoMember(2)]
		public bool GuidesEnabled;

		[ProtoMember(3)]
		public bool[] GuidePagesViewed;

		[ProtoMember(4)]
		public string Password;
		
		[ProtoMember(5)]
		public bool HasDisabledAds;

		[ProtoMember(6)]
		public string username;

		[ProtoMember(7)]
		public string HostAssigned;

		[ProtoMember(8)]
		public string PortAssigned;

		[ProtoMember(9)]
		public bool Music;

		[ProtoMember(10)]
		public bool ShowAbilities;

		[ProtoMember(11)]
		public bool[] LevelsPlayed;

		[ProtoMember(12)]
		public int BattlesLost;

		[ProtoMember(13)]
		public int BattlesPlayed;

		[ProtoMember(14)]
		public bool SoundEffects;

		[ProtoMember(15)]
		public bool StorePassword;

		[ProtoMember(16)]
		public bool[] UsefulBools;
	}
}
