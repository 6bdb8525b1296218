/*
 * Player and Ship hold game data for the player's profile and ships. Most of their properties are
 * views over a string-keyed AllData dictionary: each setter writes the value as a string, and each
 * getter parses it back or returns a default when the key is missing. Player also has
 * ProtoMember-tagged fields for protobuf-net serialization of local settings, while ranks, Ships
 * and AllData sit outside those tags. Ship derives its combat and mobility figures on every read
 * from the stored component values: Weight feeds MovementRadius and RotationDegrees, and those
 * feed the hull-specific bonuses chosen by HullIndex.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// protobuf-net writes only the members tagged with ProtoMember here, and each tag number
/// identifies its field on the wire, so renumbering a tag stops previously written data from
/// landing in the right field.
/// </summary>
[ProtoContract]
public class Player 
{
    /// <summary>
    /// These ranks and points are plain in-memory fields with no ProtoMember tag, so protobuf-net
    /// never writes them.
    /// </summary>
    [NonSerialized]
    public int AllTimeRank;
    [NonSerialized]
    public int WeeklyRank;
    [NonSerialized]
    public int DailyRank;
    [NonSerialized]
    public int AllTimePoints;
    [NonSerialized]
    public int WeeklyPoints;
    [NonSerialized]
    public int DailyPoints;

    /// <summary>
    /// Count sits last and equals 12, the number of flags before it, so it can serve as the length
    /// of an array indexed by these values.
    /// </summary>
    public enum UsefulBooleans
    {
        HasSeenScanAchievement,
        HasSeenAirstrikeAchievement,
        HasSeenDefenseRegenAchievement,
        HasSeenMicroJumpAchievement,
        HasSeenDisruptorAchievement,
        HasSeenRepairBotsAchievement,
        Nebula,
        GasCloud,
        Asteroids,
        DisableAutoRegen,
        DisableAutoRepair,
        HasSeenWeaponOverweight,
        Count
    }

    [ProtoMember(1)]
    public int SelectedShipIndex;
    [ProtoMember(2)] 
    public bool GuidesEnabled;
    [ProtoMember(3)] 
    public bool[] GuidePagesViewed;
    [ProtoMember(4)] 
    public string Password;
    [ProtoMember(5)] 
    public bool HasDisabledAds = false;
    /// <summary>
    /// Backing field for the Username property, and the only copy of the name that protobuf-net
    /// writes (tag 6), since AllData carries no tag.
    /// </summary>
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

    /// <summary>
    /// Ships starts as three null slots, and AllData starts empty; every AllData-backed getter
    /// below returns its default until a key is written.
    /// </summary>
    [NonSerialized]
    public Ship[] Ships = new Ship[3];
    /// <summary>
    /// Values are mostly strings. Getters that cast with (string) throw InvalidCastException if
    /// another type is stored under their key, while those that call ToString accept any non-null
    /// value.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, object> AllData = new Dictionary<string, object>();


    /// <summary>
    /// Stored as "1" or "0". A missing key or any text other than "1" reads as false, but a null
    /// value under the key throws on ToString.
    /// </summary>
    public bool AcceptsChallenges
    {
        get
        {
            return AllData.ContainsKey("AcceptsChallenges") && AllData["AcceptsChallenges"].ToString() == "1";
        }
        set
        {
            AllData["AcceptsChallenges"] = value ? "1" : "0";
        }
    }
    /// <summary>
    /// A missing key gives 0, and a stored value that isn't integer text makes int.Parse throw
    /// FormatException.
    /// </summary>
    public int SessionKey
    {
        get
        {
            if (AllData.ContainsKey("SessionKey"))
                return int.Parse((string)AllData["SessionKey"]);

            return 0;

        }
        set
        {
            AllData["SessionKey"] = value.ToString();
        }
    }
    /// <summary>
    /// The setter calls value.ToString(), so assigning null throws NullReferenceException instead
    /// of clearing the entry.
    /// </summary>
    public string FacebookId
    {
        get
        {
            if (AllData.ContainsKey("FacebookId"))
                return AllData["FacebookId"].ToString();

            return string.Empty;
        }
        set
        {
            AllData["FacebookId"] = value.ToString();
        }
    }

    public bool UseFacebookProfilePicture
    {
        get
        {
            return AllData.ContainsKey("UseFacebookProfilePicture") && AllData["UseFacebookProfilePicture"].ToString() == "1";
        }
        set
        {
            AllData["UseFacebookProfilePicture"] = value ? "1" : "0";
        }
    }
    /// <summary>
    /// float.ToString and float.Parse both use the current culture, so 2.5 round-trips as "2.5"
    /// only while the culture stays the same between write and read.
    /// </summary>
    public float Salvage
    {
        get
        {
            if (AllData.ContainsKey("Salvage"))
                return float.Parse((string)AllData["Salvage"]);

            return 0;
        }
        set
        {
            AllData["Salvage"] = value.ToString();
        }
    }

    /// <summary>
    /// Shared static slot for one Player instance; it stays null until something assigns it.
    /// </summary>
    public static Player Local { get; set; }
    public int ShipyardSlots
    {
        get
        {
            if (AllData.ContainsKey("ShipyardSlots"))
                return int.Parse((string)AllData["ShipyardSlots"]);

            return 0;
        }
        set
        {
            AllData["ShipyardSlots"] = value.ToString();
        }
    }


    /// <summary>
    /// When AllData has the key, the getter copies that value into the username field, so the
    /// serialized field follows the dictionary. The setter writes both places to keep them in step.
    /// </summary>
    public string Username
    {
        get
        {
            if (AllData.ContainsKey("Username"))
                username = AllData["Username"].ToString();
            else
                return username;

            return username;
        }
        set
        {
            username = value;
            AllData["Username"] = value;
        }

    }
    public int Id
    {
        get
        {
            if (AllData.ContainsKey("Id"))
                return int.Parse((string)AllData["Id"]);

            return 0;
        }
        set
        {
            AllData["Id"] = value.ToString();
        }
    }
    /// <summary>
    /// Null is stored explicitly when the value has none, so the getter returns null both for a
    /// missing key and for a stored null. Nullable&lt;DateTime&gt;.ToString and DateTime.Parse both
    /// use the current culture.
    /// </summary>
    public DateTime? LastLogin
    {
        get
        {
            if (AllData.ContainsKey("LastLogin"))
            {
                if (AllData["LastLogin"] == null)
                    return null;

                return DateTime.Parse((string)AllData["LastLogin"]);
            }

            return null;
        }
        set
        {
            AllData["LastLogin"] = value.HasValue ? value.ToString() : null;
        }
    }
    /// <summary>
    /// Same storage rule as LastLogin: a null value and a missing key both read back as null.
    /// </summary>
    public DateTime? EBonusExpires
    {
        get
        {
            if (AllData.ContainsKey("EBonusExpires"))
            {
                if (AllData["EBonusExpires"] == null)
                    return null;

                return DateTime.Parse((string)AllData["EBonusExpires"]);
            }

            return null;
        }
        set
        {
            AllData["EBonusExpires"] = value.HasValue ? value.ToString() : null;
        }
    }
    /// <summary>
    /// The number stored here is the id that SpriteName maps to a sprite name string.
    /// </summary>
    public int ProfilePicture
    {
        get
        {
            if (AllData.ContainsKey("ProfilePicture"))
                return int.Parse((string)AllData["ProfilePicture"]);

            return 0;
        }
        set
        {
            AllData["ProfilePicture"] = value.ToString();
        }
    }

    /// <summary>
    /// Unlike the cast-based getters, this one calls ToString, so a boxed int 3 works as well as
    /// the string "3".
    /// </summary>
    public int Airstrikes
    {
        get
        {
            if (AllData.ContainsKey("Airstrikes"))
                return int.Parse(AllData["Airstrikes"].ToString());

            return 0;
        }
        set
        {
            AllData["Airstrikes"] = value.ToString();
        }
    }

    public int Scans
    {
        get
        {
            if (AllData.ContainsKey("Scans"))
                return int.Parse(AllData["Scans"].ToString());

            return 0;
        }
        set
        {
            AllData["Scans"] = value.ToString();
        }
    }

    /// <summary>
    /// Returns null, not an empty string, when the key is missing. The setter stores the value as
    /// given, null included.
    /// </summary>
    public string Email
    {
        get
        {
            if (AllData.ContainsKey("Email"))
                return (string)AllData["Email"];

            return null;
        }
        set
        {
            AllData["Email"] = value;
        }
    }

    /// <summary>
    /// Maps ProfilePicture into ranges: 7 gives "male7-01", 57 gives "female7-01", 103 gives
    /// "flag_3", and a negative id gives an empty string. Each comparison reads and parses
    /// ProfilePicture again. The mapping matches GetSpriteName.
    /// </summary>
    public string SpriteName
    {
        get
        {
            if (ProfilePicture >= 0)
            {
                if (ProfilePicture < 50)
                {
                    return "male" + ProfilePicture + "-01";
                }
                else if (ProfilePicture < 100)
                {
                    return "female" + (ProfilePicture - 50) + "-01";
                }
                else
                {
                    return "flag_" + (ProfilePicture - 100);
                }
            }

            return string.Empty;
        }
    }


    /// <summary>
    /// Returns an empty string when the key is missing. Assigning null throws in the setter's
    /// ToString.
    /// </summary>
    public string ShipName
    {
        get
        {
            if (AllData.ContainsKey("ShipName"))
                return AllData["ShipName"].ToString();

            return string.Empty;
        }
        set
        {
            AllData["ShipName"] = value.ToString();
        }
    }

    /// <summary>
    /// Stored as culture-formatted float text, as with Salvage.
    /// </summary>
    public float Rating
    {
        get
        {
            if (AllData.ContainsKey("Rating"))
                return float.Parse(AllData["Rating"].ToString());

            return 0;
        }
        set
        {
            AllData["Rating"] = value.ToString();
        }
    }

    public int Rank
    {
        get
        {
            if (AllData.ContainsKey("Rank"))
                return int.Parse(AllData["Rank"].ToString());

            return 0;
        }
        set
        {
            AllData["Rank"] = value.ToString();
        }
    }

    public int Points
    {
        get
        {
            if (AllData.ContainsKey("Points"))
                return int.Parse(AllData["Points"].ToString());

            return 0;
        }
        set
        {
            AllData["Points"] = value.ToString();
        }
    }

    public int Wins
    {
        get
        {
            if (AllData.ContainsKey("Wins"))
                return int.Parse(AllData["Wins"].ToString());

            return 0;
        }
        set
        {
            AllData["Wins"] = value.ToString();
        }
    }

    /// <summary>
    /// Stored under the short key "EPur", so code reading AllData directly has to use that key, not
    /// the property name.
    /// </summary>
    public int EonarsPurchased
    {
        get
        {
            if (AllData.ContainsKey("EPur"))
                return int.Parse(AllData["EPur"].ToString());

            return 0;
        }
        set
        {
            AllData["EPur"] = value.ToString();
        }
    }

    public int Draws
    {
        get
        {
            if (AllData.ContainsKey("Draws"))
                return int.Parse(AllData["Draws"].ToString());

            return 0;
        }
        set
        {
            AllData["Draws"] = value.ToString();
        }
    }

    public int Losses
    {
        get
        {
            if (AllData.ContainsKey("Losses"))
                return int.Parse(AllData["Losses"].ToString());

            return 0;
        }
        set
        {
            AllData["Losses"] = value.ToString();
        }
    }

    /// <summary>
    /// Same id-to-sprite mapping as SpriteName, usable for any id without a Player instance. For
    /// example, 149 gives "flag_49".
    /// </summary>
    public static string GetSpriteName(int id)
    {
        if (id >= 0)
        {
            if (id < 50)
            {
                return "male" + id + "-01";
            }
            else if (id < 100)
            {
                return "female" + (id - 50) + "-01";
            }
            else
            {
                return "flag_" + (id - 100);
            }
        }

        return string.Empty;
    }
    /// <summary>
    /// Integer stored as text. A missing key gives 0.
    /// </summary>
    public int EBonus
    {
        get
        {
            if (AllData.ContainsKey("EBonus"))
                return int.Parse(AllData["EBonus"].ToString());

            return 0;
        }
        set
        {
            AllData["EBonus"] = value.ToString();
        }
    }

}
/// <summary>
/// Ship has no ProtoContract attribute. Its state lives in AllData plus a few plain fields, and
/// every stat-derived value is recomputed on each read.
/// </summary>
public class Ship 
{
    /// <summary>
    /// Kind of battle recorded in InBattleType.
    /// </summary>
    public enum BattleType
    {
        Legacy,
        StarLeague,
        StarLeagueAi
    }

    #region Bonus Calcs

    /// <summary>
    /// A share of RotationDegrees chosen by hull: 15% for hulls 1, 6, 9 and 10, 20% for hull 11,
    /// 35% for hull 14, and 0 for all other hulls. The result is truncated to int; hull 14 at 240
    /// degrees gives 84.
    /// </summary>
    public int ThrusterBonus
    {
        get
        {
            switch (HullIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return (int)(RotationDegrees * 0.15f);
                case 2:
                case 3:
                case 4:
                case 5:
                    return 0;
                case 6:
                    return (int)(RotationDegrees * 0.15f);
                case 7:
                    return 0;
                case 8:
                    return 0;
                case 9:
                    return (int)(RotationDegrees * 0.15f);
                case 10:
                    return (int)(RotationDegrees * 0.15f);
                case 11:
                    return (int)(RotationDegrees * 0.2f);
                case 12:
                    return 0;
                case 13:
                    return 0;
                case 14:
                    return (int)(RotationDegrees * 0.35f);
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Same hull pattern as ThrusterBonus, applied to MovementRadius. Hull 11 at a radius of 900
    /// gives (int)180.0 = 180.
    /// </summary>
    public int EngineBonus
    {
        get
        {
            switch (HullIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return (int)(MovementRadius * 0.15f);
                case 2:
                case 3:
                case 4:
                case 5:
                    return 0;
                case 6:
                    return (int)(MovementRadius * 0.15f);
                case 7:
                    return 0;
                case 8:
                    return 0;
                case 9:
                    return (int)(MovementRadius * 0.15f);
                case 10:
                    return (int)(MovementRadius * 0.15f);
                case 11:
                    return (int)(MovementRadius * 0.2f);
                case 12:
                    return 0;
                case 13:
                    return 0;
                case 14:
                    return (int)(MovementRadius * 0.35f);
                default:
                    return 0;
            }
        }
    }
    /// <summary>
    /// Hulls 2 and 10 get 15% of Shield, hulls 8 and 9 get 10%, hull 11 gets 20%, hull 13 gets 25%,
    /// and the rest get 0. The result isn't truncated, so Shield 8 on hull 13 gives 2.0.
    /// </summary>
    public float ShieldBonus
    {
        get
        {
            switch (HullIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return Shield * 0.15f;
                case 3:
                    return 0;
                case 4:
                    return 0;
                case 5:
                    return 0;
                case 6:
                    return 0;
                case 7:
                    return 0;
                case 8:
                    return Shield * 0.1f;
                case 9:
                    return Shield * 0.1f;
                case 10:
                    return Shield * 0.15f;
                case 11:
                    return Shield * 0.2f;
                case 12:
                    return 0;
                case 13:
                    return Shield * 0.25f;
                case 14:
                    return 0;
                default:
                    return 0;
            }
        }
    }
    /// <summary>
    /// Hulls 3 and 10 get 15% of Armour, hulls 8 and 9 get 10%, hulls 11 and 13 get 25%, and hull
    /// 14 falls through to the default of 0.
    /// </summary>
    public float ArmourBonus
    {
        get
        {
            switch (HullIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return 0;
                case 3:
                    return Armour * 0.15f;
                case 4:
                    return 0;
                case 5:
                    return 0;
                case 6:
                    return 0;
                case 7:
                    return 0;
                case 8:
                    return Armour * 0.1f;
                case 9:
                    return Armour * 0.1f;
                case 10:
                    return Armour * 0.15f;
                case 11:
                    return Armour * 0.25f;
                case 12:
                    return 0;
                case 13:
                    return Armour * 0.25f;
                case 14:
                default:
                    return 0;
            }
        }
    }
    /// <summary>
    /// Hulls 4 and 10 get 15% of PD, hulls 8 and 9 get 10%, hull 11 gets 20%, hull 13 gets 25%, and
    /// hull 14 shares the default of 0.
    /// </summary>
    public float PointDefenseBonus
    {
        get
        {
            switch (HullIndex)
            {
                case 0:
                    return 0;
                case 1:
                    return 0;
                case 2:
                    return 0;
                case 3:
                    return 0;
                case 4:
                    return PD * 0.15f;
                case 5:
                    return 0;
                case 6:
                    return 0;
                case 7:
                    return 0;
                case 8:
                    return PD * 0.1f;
                case 9:
                    return PD * 0.1f;
                case 10:
                    return PD * 0.15f;
                case 11:
                    return PD * 0.2f;
                case 12:
                    return 0;
                case 13:
                    return PD * 0.25f;
                case 14:
                default:
                    return 0;
            }

        }
    }
    /// <summary>
    /// Every hull from 0 to 14 gets a nonzero share of HullIntegrity, from 8% up to 30% for hull
    /// 12; an index outside that range gives 0. The default ship (HullIntegrity 5, hull 0) gets
    /// 0.65.
    /// </summary>
    public float HullBonus
    {
        get
        {
            switch (HullIndex)
            {
                case 0:
                    return HullIntegrity*0.13f;
                case 1:
                    return HullIntegrity*0.08f;
                case 2:
                    return HullIntegrity*0.08f;
                case 3:
                    return HullIntegrity*0.08f;
                case 4:
                    return HullIntegrity*0.08f;
                case 5:
                    return HullIntegrity*0.15f;
                case 6:
                    return HullIntegrity*0.17f;
                case 7:
                    return HullIntegrity * 0.20f;
                case 8:
                    return HullIntegrity * 0.13f;
                case 9:
                    return HullIntegrity * 0.20f;
                case 10:
                    return HullIntegrity * 0.20f;
                case 11:
                    return HullIntegrity * 0.15f;
                case 12:
                    return HullIntegrity * 0.30f;
                case 13:
                    return HullIntegrity * 0.15f;
                case 14:
                    return HullIntegrity * 0.20f;
                default:
                    return 0;
            }
        }
    }
    #endregion

    /// <summary>
    /// Lower clamps for RotationDegrees and MovementRadius. No amount of weight can push either
    /// below these values.
    /// </summary>
    public const float MinRotation = 60;
    public const float MinMovement = 250;

    /// <summary>
    /// Same string-backed store as Player.AllData. Each stat getter parses its entry on every call,
    /// so derived values such as Weight parse several keys per read.
    /// </summary>
    public Dictionary<string, object> AllData = new Dictionary<string, object>();
    /// <summary>
    /// Battle state, rating and ranks are plain fields outside AllData, so they aren't among the
    /// string entries and don't pass through its parsing.
    /// </summary>
    public bool IsInBattle;
    public BattleType InBattleType;
    public bool WaitingForLocalPlayer;
    public bool IsChallenging;
    public float Rating;
    public int ClassRank;
    public int UniversalRank;

    /// <summary>
    /// Checks for the key and a non-null value in one condition. A missing or null entry gives
    /// null, and any other entry is parsed as culture-formatted date text.
    /// </summary>
    public DateTime? Commissioned
    {
        get
        {
            if (AllData.ContainsKey("Commissioned") && AllData["Commissioned"] != null)
                return DateTime.Parse((string)AllData["Commissioned"]);
            return null;
        }
        set
        {
            AllData["Commissioned"] = value.HasValue ? value.ToString() : null;
        }
    }
    public int SlotIndex
    {
        get
        {
            if (AllData.ContainsKey("SlotIndex"))
                return int.Parse((string)AllData["SlotIndex"]);

            return 0;
        }
        set
        {
            AllData["SlotIndex"] = value.ToString();
        }
    }
    public int Id
    {
        get
        {
            if (AllData.ContainsKey("Id"))
                return int.Parse((string)AllData["Id"]);

            return 0;
        }
        set
        {
            AllData["Id"] = value.ToString();
        }
    }
    /// <summary>
    /// Returns null when the key is missing. Assigning null throws in the setter's ToString.
    /// </summary>
    public string Name
    {
        get
        {
            if (AllData.ContainsKey("Name"))
                return (string)AllData["Name"];

            return null;
        }
        set
        {
            AllData["Name"] = value.ToString();
        }
    }
    /// <summary>
    /// Selects the case in every bonus switch above. The constructor sets it to 0, and an unset key
    /// also reads as 0.
    /// </summary>
    public int HullIndex
    {
        get
        {
            if (AllData.ContainsKey("HullIndex"))
                return int.Parse((string)AllData["HullIndex"]);

            return 0;
        }
        set
        {
            AllData["HullIndex"] = value.ToString();
        }
    }
    public int Laser
    {
        get
        {
            if (AllData.ContainsKey("Laser"))
                return int.Parse((string)AllData["Laser"]);

            return 0;
        }
        set
        {
            AllData["Laser"] = value.ToString();
        }
    }
    public int Cannon
    {
        get
        {
            if (AllData.ContainsKey("Cannon"))
                return int.Parse((string)AllData["Cannon"]);

            return 0;
        }
        set
        {
            AllData["Cannon"] = value.ToString();
        }
    }
    public int Missile
    {
        get
        {
            if (AllData.ContainsKey("Missile"))
                return int.Parse((string)AllData["Missile"]);

            return 0;
        }
        set
        {
            AllData["Missile"] = value.ToString();
        }
    }
    public int Shield
    {
        get
        {
            if (AllData.ContainsKey("Shield"))
                return int.Parse((string)AllData["Shield"]);

            return 0;
        }
        set
        {
            AllData["Shield"] = value.ToString();
        }
    }
    public int Armour
    {
        get
        {
            if (AllData.ContainsKey("Armour"))
                return int.Parse((string)AllData["Armour"]);

            return 0;
        }
        set
        {
            AllData["Armour"] = value.ToString();
        }
    }
    public int PD
    {
        get
        {
            if (AllData.ContainsKey("PD"))
                return int.Parse((string)AllData["PD"]);

            return 0;
        }
        set
        {
            AllData["PD"] = value.ToString();
        }
    }
    public int HullIntegrity
    {
        get
        {
            if (AllData.ContainsKey("HullIntegrity"))
                return int.Parse((string)AllData["HullIntegrity"]);

            return 0;
        }
        set
        {
            AllData["HullIntegrity"] = value.ToString();
        }
    }
    public int Engine
    {
        get
        {
            if (AllData.ContainsKey("Engine"))
                return int.Parse((string)AllData["Engine"]);

            return 0;
        }
        set
        {
            AllData["Engine"] = value.ToString();
        }
    }

    public int Thrusters
    {
        get
        {
            if (AllData.ContainsKey("Thrusters"))
                return int.Parse((string)AllData["Thrusters"]);

            return 0;
        }
        set
        {
            AllData["Thrusters"] = value.ToString();
        }
    }

    /// <summary>
    /// RbotsPc, Rbots, DReg, DRegPc, MJumps and Disruptors follow the same string store. The
    /// constructor seeds them as 2, 15, 15, 2, 3 and 3.
    /// </summary>
    public int RbotsPc
    {
        get
        {
            if (AllData.ContainsKey("RbotsPc"))
                return int.Parse((string)AllData["RbotsPc"]);

            return 0;
        }
        set
        {
            AllData["RbotsPc"] = value.ToString();
        }
    }

    public int Rbots
    {
        get
        {
            if (AllData.ContainsKey("Rbots"))
                return int.Parse((string)AllData["Rbots"]);

            return 0;
        }
        set
        {
            AllData["Rbots"] = value.ToString();
        }
    }
    public int DReg
    {
        get
        {
            if (AllData.ContainsKey("DReg"))
                return int.Parse((string)AllData["DReg"]);

            return 0;
        }
        set
        {
            AllData["DReg"] = value.ToString();
        }
    }

    public int DRegPc
    {
        get
        {
            if (AllData.ContainsKey("DRegPc"))
                return int.Parse((string)AllData["DRegPc"]);

            return 0;
        }
        set
        {
            AllData["DRegPc"] = value.ToString();
        }
    }
    public int MJumps
    {
        get
        {
            if (AllData.ContainsKey("MJumps"))
                return int.Parse((string)AllData["MJumps"]);

            return 0;
        }
        set
        {
            AllData["MJumps"] = value.ToString();
        }
    }
    public int Disruptors
    {
        get
        {
            if (AllData.ContainsKey("Disruptors"))
                return int.Parse((string)AllData["Disruptors"]);

            return 0;
        }
        set
        {
            AllData["Disruptors"] = value.ToString();
        }
    }
    public int Airstrikes
    {
        get
        {
            if (AllData.ContainsKey("Airstrikes"))
                return int.Parse((string)AllData["Airstrikes"]);

            return 0;
        }
        set
        {
            AllData["Airstrikes"] = value.ToString();
        }
    }
    public int Scans
    {
        get
        {
            if (AllData.ContainsKey("Scans"))
                return int.Parse((string)AllData["Scans"]);

            return 0;
        }
        set
        {
            AllData["Scans"] = value.ToString();
        }
    }
    /// <summary>
    /// HullIntegrity counts three times and Thrusters isn't included. The default ship gives
    /// 1+1+1+2+2+2+15+1 = 25.
    /// </summary>
    public int TotalPower
    {
        get
        {
            return Laser
            + Cannon
            + Missile
            + Shield
            + Armour
            + PD
            + (HullIntegrity * 3)
            + Engine;
        }
    }
    /// <summary>
    /// Sum of the three weapon stats, 3 for the default ship. It is counted double in Weight.
    /// </summary>
    public int AttackPower
    {
        get
        {
            return Laser
            + Cannon
            + Missile;
        }
    }
    /// <summary>
    /// Shield plus Armour plus PD, 6 for the default ship.
    /// </summary>
    public int DefensePower
    {
        get
        {
            return Shield
            + Armour
            + PD;
        }
    }
    /// <summary>
    /// Weapons count double, hull integrity once, and defense plus mobility parts about a third,
    /// truncated. Default ship: (2+2+2+1+1) × 0.333 = 2.664 truncates to 2, so the weight is 3 × 2
    /// + 5 + 2 = 13.
    /// </summary>
    public int Weight
    {
        get
        {
            int defense = (int)((Shield + Armour + PD + Engine + Thrusters) * 0.333f);

            return AttackPower * 2 + HullIntegrity + defense;
        }
    }
    /// <summary>
    /// Starts at MaxMovement (900), subtracts 8 per point of Weight, adds 52 per point of Engine,
    /// then clamps to the range 250 to 900. Default ship: 900 − 104 + 52 = 848. Because the start
    /// value equals the upper clamp, Engine can only offset weight, never raise the radius past
    /// 900.
    /// </summary>
    public float MovementRadius
    {
        get
        {
            float dis = MaxMovement;

            dis -= Weight * 8;
            dis += Engine * 52;

            if (dis < MinMovement)
                return MinMovement;
            else if (dis > MaxMovement)
                return MaxMovement;
            else
                return dis;
        }
    }
    /// <summary>
    /// Fixed at 240, below the 300 that RotationDegrees starts from, so a light ship is capped
    /// here.
    /// </summary>
    public float MaxRotation
    {
        get
        {
            return 240;
        }
    }


    /// <summary>
    /// Fixed at 900. It is both the starting value and the upper clamp of MovementRadius.
    /// </summary>
    public float MaxMovement
    {
        get
        {
            return 900;
        }
    }
    /// <summary>
    /// Starts at 300, subtracts 3 per point of Weight, adds 18 per point of Thrusters, then clamps
    /// to the range 60 to 240. Default ship: 300 − 39 + 18 = 279, clamped to 240.
    /// </summary>
    public float RotationDegrees
    {
        get
        {
            var degrees = 300f;

            degrees -= Weight * 3;
            degrees += Thrusters * 18;

            if (degrees < MinRotation)
                return MinRotation;
            else if (degrees > MaxRotation)
                return MaxRotation;
            else
                return degrees;
        }
    }
    /// <summary>
    /// Writable per-ship fields starting at 100, unlike MaxRotation and MaxMovement, which are
    /// fixed getters.
    /// </summary>
    public int MaxEngine = 100;
    public int MaxThruster = 100;
    public int MaxHullIntegrity = 100;


    /// <summary>
    /// Seeds the stats through the property setters, so each of these keys exists in AllData as a
    /// string from construction onward. Id, Name, SlotIndex, Commissioned, Airstrikes and Scans
    /// stay unset and read as their defaults.
    /// </summary>
    public Ship()
    {
        Laser = 1;
        Cannon = 1;
        Missile = 1;
        Armour = 2;
        Shield = 2;
        PD = 2;
        HullIndex = 0;
        HullIntegrity = 5;
        Engine = 1;
        Thrusters = 1;
        IsInBattle = false;
        IsChallenging = false;


        Rbots = 15;
        RbotsPc = 2;
        DReg = 15;
        DRegPc = 2;
        MJumps = 3;
        Disruptors = 3;
    }
}
