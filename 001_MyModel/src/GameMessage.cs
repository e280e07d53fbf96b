/*
 * Defines the protobuf-net wire contracts for a battle protocol, with Message as the envelope that
 * every other top-level contract here hangs from: a required type enum, a repeated list of
 * per-user Delta records and optional sub-message slots. Each class pairs a private backing field
 * with a property tagged by ProtoMember, and the tag number, not the position in the class body,
 * identifies a field on the wire. Optional fields are skipped when they equal their DefaultValue,
 * and a reader that finds no tag keeps the field initializer, so the attribute and initializer
 * must agree. Every class keeps unknown tags in an extension object so that they survive a read
 * and rewrite.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
namespace GameMessage
{
    /// <summary>
    /// Carries a subject id and a response status, both as TwosComplement varints, so a negative
    /// subjectId costs ten bytes on the wire rather than one.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Action")]
    public class Action : IExtensible
    {
        /// <summary>
        /// Required, so it is written even when zero.
        /// </summary>
        private int _subjectId;
        [ProtoMember(1, IsRequired = true, Name=@"subjectId", DataFormat = DataFormat.TwosComplement)]
        public int subjectId
        {
            get { return _subjectId; }
            set { _subjectId = value; }
        }
        /// <summary>
        /// Initializer and DefaultValue both hold ActionResponseCode.OK: a status equal to OK is
        /// not written, and a reader that finds no tag 2 keeps OK from this initializer, so
        /// changing one without the other would alter values across a round trip.
        /// </summary>
        private ActionResponseCode _status = ActionResponseCode.OK;
        [DefaultValue(ActionResponseCode.OK), ProtoMember(2, IsRequired = false, Name=@"status", DataFormat = DataFormat.TwosComplement)]
        public ActionResponseCode status
        {
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// Buffer for tags this class does not declare; Extensible.GetExtensionObject creates it
        /// lazily when asked with createIfMissing set, so an instance that never meets an unknown
        /// tag keeps it null.
        /// </summary>
        private ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// protobuf-net calls this while reading unknown tags and while writing; the field is
        /// passed by ref so the helper can store a newly created buffer back into it.
        /// </summary>
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }

    /// <summary>
    /// Only token is required; the five other strings default to empty and are omitted from the
    /// output when empty.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Auth")]
    public class Auth : IExtensible
    {
        private string _token;
        [ProtoMember(1, IsRequired = true, Name=@"token", DataFormat = DataFormat.Default)]
        public string token
        {
            get { return _token; }
            set { _token = value; }
        }
        /// <summary>
        /// Initialised to empty rather than null, matching the DefaultValue, so a reader that meets
        /// no tag 2 leaves an empty string; platform, clientBuild, version and model follow the
        /// same pattern.
        /// </summary>
        private string _ticket = "";
        [ProtoMember(2, IsRequired = false, Name=@"ticket", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string ticket
        {
            get { return _ticket; }
            set { _ticket = value; }
        }
        private string _platform = "";
        [ProtoMember(3, IsRequired = false, Name=@"platform", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string platform
        {
            get { return _platform; }
            set { _platform = value; }
        }
        private string _clientBuild = "";
        [ProtoMember(4, IsRequired = false, Name=@"clientBuild", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string clientBuild
        {
            get { return _clientBuild; }
            set { _clientBuild = value; }
        }
        private string _version = "";
        [DefaultValue(""), ProtoMember(5, IsRequired = false, Name=@"version", DataFormat = DataFormat.Default)]
        public string version
        {
            get { return _version; }
            set { _version = value; }
        }
        private string _model = "";
        [ProtoMember(6, IsRequired = false, Name=@"model", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string model
        {
            get { return _model; }
            set { _model = value; }
        }
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

    /// <summary>
    /// origin and targetUserId are required and always written; subjectId and targetId are optional
    /// and skipped when zero.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Delayed")]
    public class Delayed : IExtensible
    {
        private Delayed.DelayedOrigin _origin;
        [ProtoMember(1, IsRequired = true, Name=@"origin", DataFormat = DataFormat.TwosComplement)]
        public Delayed.DelayedOrigin origin
        {
            get { return _origin; }
            set { _origin = value; }
        }
        /// <summary>
        /// ZigZag maps signed values to small unsigned ones, for example 0 to 0, -1 to 1 and 1 to
        /// 2, so a small negative id stays one byte instead of the ten a TwosComplement negative
        /// would take.
        /// </summary>
        private int _subjectId = default(int);
        [DefaultValue(default(int)), ProtoMember(2, IsRequired = false, Name=@"subjectId", DataFormat = DataFormat.ZigZag)]
        public int subjectId
        {
            get { return _subjectId; }
            set { _subjectId = value; }
        }
        private int _targetId = default(int);
        [DefaultValue(default(int)), ProtoMember(3, IsRequired = false, Name=@"targetId", DataFormat = DataFormat.ZigZag)]
        public int targetId
        {
            get { return _targetId; }
            set { _targetId = value; }
        }
        /// <summary>
        /// Required long with TwosComplement: written even when zero, and a large 64-bit id can
        /// take up to ten varint bytes.
        /// </summary>
        private long _targetUserId;
        [ProtoMember(4, IsRequired = true, Name=@"targetUserId", DataFormat = DataFormat.TwosComplement)]
        public long targetUserId
        {
            get { return _targetUserId; }
            set { _targetUserId = value; }
        }
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

        /// <summary>
        /// Only the six members carrying ProtoEnum attributes have distinct values; every later
        /// name is an alias that compiles to one of those six integers, so DRONE_FIRE,
        /// REGEN_OVER_TIME and DRONE_DESTROYED all equal 4 and cannot be told apart once assigned.
        /// </summary>
        [ProtoContract(Name=@"DelayedOrigin")]
        public enum DelayedOrigin
        {
            
            [ProtoEnum(Name=@"SPECIAL", Value=0)]
            SPECIAL = 0,
            
            [ProtoEnum(Name=@"BURNING", Value=1)]
            BURNING = 1,
            
            [ProtoEnum(Name=@"CHARGE", Value=2)]
            CHARGE = 2,
            
            [ProtoEnum(Name=@"MULTISHOT", Value=3)]
            MULTISHOT = 3,
            
            [ProtoEnum(Name=@"DRONE", Value=4)]
            DRONE = 4,
            
            [ProtoEnum(Name=@"STUN", Value=5)]
            STUN = 5,
            /// <summary>
            /// Because aliases share their target's value, a switch cannot list BURNING and
            /// ROOM_DAMAGE_OVER_TIME as separate cases (the compiler rejects duplicate case
            /// values), and ToString on a shared value may return any of its names.
            /// </summary>
            ROOM_DAMAGE_OVER_TIME = BURNING,
            UNKNOWN_DELAYED_ORIGIN = SPECIAL,
            TARGETED_HIT = CHARGE,
            SUSTAINED_DAMAGE_OVER_TIME = MULTISHOT,
            REGEN_OVER_TIME = DRONE,
            ROOM_BUFF_OVER_TIME = STUN,
            DRONE_FIRE = DRONE,
            DRONE_BURNING = BURNING,
            DRONE_STUNNED = STUN,
            FIRST_SHOT = CHARGE,
            SHOOT = MULTISHOT,
            DRONE_DESTROYED = DRONE,
            CHARGING = CHARGE,
            Burning = BURNING,
            Shock = STUN,
            NONE = SPECIAL,
            SHIP = BURNING,
            WORLD = SPECIAL,
            SPECIAL_STUN = STUN
        }
  }
    /// <summary>
    /// Per-user change record keyed by the required userId; the scalar stats are optional ZigZag
    /// ints omitted when zero, so on the wire an explicit 0 and an absent value look the same and
    /// both read back as 0.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Delta")]
    public class Delta : IExtensible
    {
        private long _userId;
        [ProtoMember(1, IsRequired = true, Name=@"userId", DataFormat = DataFormat.TwosComplement)]
        public long userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        private int _energy = default(int);
        [DefaultValue(default(int)), ProtoMember(2, IsRequired = false, Name=@"energy", DataFormat = DataFormat.ZigZag)]
        public int energy
        {
            get { return _energy; }
            set { _energy = value; }
        }
        private int _shipHp = default(int);
        [DefaultValue(default(int)), ProtoMember(3, IsRequired = false, Name=@"shipHp", DataFormat = DataFormat.ZigZag)]
        public int shipHp
        {
            get { return _shipHp; }
            set { _shipHp = value; }
        }
        /// <summary>
        /// Getter-only list created once: protobuf-net adds decoded entries to this existing
        /// instance, so callers fill it with Add, and an empty list writes nothing at all for tag
        /// 4.
        /// </summary>
        private readonly List<Delta.SystemDelta> _roomsHp = new List<Delta.SystemDelta>();
        [ProtoMember(4, DataFormat = DataFormat.Default, Name="roomsHp")]
        public List<Delta.SystemDelta> roomsHp
        {
            get { return _roomsHp; }
        }
        /// <summary>
        /// Same item type and handling as roomsHp, under tag 5.
        /// </summary>
        private readonly List<Delta.SystemDelta> _dronesHp = new List<Delta.SystemDelta>();
        [ProtoMember(5, DataFormat = DataFormat.Default, Name="dronesHp")]
        public List<Delta.SystemDelta> dronesHp
        {
            get { return _dronesHp; }
        }
        /// <summary>
        /// Each repeated SystemFlag entry is written as its own tag 6 record; an empty list writes
        /// nothing.
        /// </summary>
        private readonly List<Delta.SystemFlag> _stunned = new List<Delta.SystemFlag>();
        [ProtoMember(6, DataFormat = DataFormat.Default, Name="stunned")]
        public List<Delta.SystemFlag> stunned
        {
            get { return _stunned; }
        }
        private int _shield = default(int);
        [ProtoMember(7, IsRequired = false, Name=@"shield", DataFormat = DataFormat.ZigZag), DefaultValue(default(int))]
        public int shield
        {
            get { return _shield; }
            set { _shield = value; }
        }
        private int _flare = default(int);
        [DefaultValue(default(int)), ProtoMember(8, IsRequired = false, Name=@"flare", DataFormat = DataFormat.ZigZag)]
        public int flare
        {
            get { return _flare; }
            set { _flare = value; }
        }
        private int _maxShield = default(int);
        [DefaultValue(default(int)), ProtoMember(9, IsRequired = false, Name=@"maxShield", DataFormat = DataFormat.ZigZag)]
        public int maxShield
        {
            get { return _maxShield; }
            set { _maxShield = value; }
        }
        private int _maxFlare = default(int);
        [DefaultValue(default(int)), ProtoMember(10, IsRequired = false, Name=@"maxFlare", DataFormat = DataFormat.ZigZag)]
        public int maxFlare
        {
            get { return _maxFlare; }
            set { _maxFlare = value; }
        }
        /// <summary>
        /// Repeated tag 11; each entry is a CancelledDamage record with three required fields.
        /// </summary>
        private readonly List<Delta.CancelledDamage> _cancelled = new List<Delta.CancelledDamage>();
        [ProtoMember(11, DataFormat = DataFormat.Default, Name="cancelled")]
        public List<Delta.CancelledDamage> cancelled
        {
            get { return _cancelled; }
        }
        /// <summary>
        /// All three fields are required, so every entry writes systemId, count and dps even when
        /// they are zero.
        /// </summary>
        [global::System.Serializable, ProtoContract(Name=@"CancelledDamage")]
        public class CancelledDamage : IExtensible
        {
            private int _systemId;
            [ProtoMember(1, IsRequired = true, Name=@"systemId", DataFormat = DataFormat.ZigZag)]
            public int systemId
            {
                get { return _systemId; }
                set { _systemId = value; }
            }
            
            private int _count;
            [ProtoMember(2, IsRequired = true, Name=@"count", DataFormat = DataFormat.ZigZag)]
            public int count
            {
                get { return _count; }
                set { _count = value; }
            }
            
            private int _dps;
            [ProtoMember(3, IsRequired = true, Name=@"dps", DataFormat = DataFormat.ZigZag)]
            public int dps
            {
                get { return _dps; }
                set { _dps = value; }
            }
            private ProtoBuf.IExtension extensionObject;
            IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
  
        /// <summary>
        /// Sits between the nested classes, which does not matter to the wire format; only tag 12
        /// identifies it, and an empty string is omitted.
        /// </summary>
        private string _nextSpecial = "";
        [ProtoMember(12, IsRequired = false, Name=@"nextSpecial", DataFormat = DataFormat.Default), DefaultValue("")]
        public string nextSpecial
        {
            get { return _nextSpecial; }
            set { _nextSpecial = value; }
        }
        /// <summary>
        /// Pairs a system id with an hp value, both required and ZigZag, so a negative hp such as
        /// -3 still encodes in one byte as 5.
        /// </summary>
        [global::System.Serializable, ProtoContract(Name=@"SystemDelta")]
        public class SystemDelta : IExtensible
        {
            private int _systemId;
            [ProtoMember(1, IsRequired = true, Name=@"systemId", DataFormat = DataFormat.ZigZag)]
            public int systemId
            {
                get { return _systemId; }
                set { _systemId = value; }
            }
            
            private int _hp;
            [ProtoMember(2, IsRequired = true, Name=@"hp", DataFormat = DataFormat.ZigZag)]
            public int hp
            {
                get { return _hp; }
                set { _hp = value; }
            }
            private ProtoBuf.IExtension extensionObject;
            IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
  
        /// <summary>
        /// active is a required bool, so false is written explicitly as varint 0 rather than
        /// omitted.
        /// </summary>
        [global::System.Serializable, ProtoContract(Name=@"SystemFlag")]
        public class SystemFlag : IExtensible
        {
            private int _systemId;
            [ProtoMember(1, IsRequired = true, Name=@"systemId", DataFormat = DataFormat.ZigZag)]
            public int systemId
            {
                get { return _systemId; }
                set { _systemId = value; }
            }
            private bool _active;
            [ProtoMember(2, IsRequired = true, Name=@"active", DataFormat = DataFormat.Default)]
            public bool active
            {
                get { return _active; }
                set { _active = value; }
            }
            private ProtoBuf.IExtension extensionObject;
            IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
  
        /// <summary>
        /// Holds unknown tags read into a Delta, so tags added later pass through unchanged when
        /// the message is rewritten.
        /// </summary>
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

    /// <summary>
    /// Only endBattleState is required; winnerId is skipped when 0 and each outcome when null, so a
    /// reader that receives neither sees 0 and null references.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"EndBattle")]
    public class EndBattle : IExtensible
    {
        private EndBattle.BattleStateType _endBattleState;
        [ProtoMember(1, IsRequired = true, Name=@"endBattleState", DataFormat = DataFormat.TwosComplement)]
        public EndBattle.BattleStateType endBattleState
        {
            get { return _endBattleState; }
            set { _endBattleState = value; }
        }
        private long _winnerId = default(long);
        [DefaultValue(default(long)), ProtoMember(2, IsRequired = false, Name=@"winnerId", DataFormat = DataFormat.TwosComplement)]
        public long winnerId
        {
            get { return _winnerId; }
            set { _winnerId = value; }
        }
        /// <summary>
        /// Null-defaulted sub-message: nothing is written while unset, and code reading it must
        /// allow for null.
        /// </summary>
        private EndBattle.RankingOutcome _winnerOutcome = null;
        [DefaultValue(null), ProtoMember(3, IsRequired = false, Name=@"winnerOutcome", DataFormat = DataFormat.Default)]
        public EndBattle.RankingOutcome winnerOutcome
        {
            get { return _winnerOutcome; }
            set { _winnerOutcome = value; }
        }
        private EndBattle.RankingOutcome _loserOutcome = null;
        [ProtoMember(4, IsRequired = false, Name=@"loserOutcome", DataFormat = DataFormat.Default), DefaultValue(null)]
        public EndBattle.RankingOutcome loserOutcome
        {
            get { return _loserOutcome; }
            set { _loserOutcome = value; }
        }
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

        /// <summary>
        /// WIN and DEFEAT are both aliases of WINNER, so all three equal 0 and any comparison
        /// against one matches the others; likewise DRAW equals TIME_OUT (1),
        /// INVALID_BATTLE_STATE_TYPE equals RETREAT (2) and INTERNAL_ERROR equals DISCONNECTED (3).
        /// </summary>
        [ProtoContract(Name=@"BattleStateType")]
        public enum BattleStateType
        {
            
            [ProtoEnum(Name=@"WINNER", Value=0)]
            WINNER = 0,
            
            [ProtoEnum(Name=@"TIME_OUT", Value=1)]
            TIME_OUT = 1,
            
            [ProtoEnum(Name=@"RETREAT", Value=2)]
            RETREAT = 2,
            
            [ProtoEnum(Name=@"DISCONNECTED", Value=3)]
            DISCONNECTED = 3,
            WIN = WINNER,
            DRAW = TIME_OUT,
            INTERNAL_ERROR = DISCONNECTED,
            INVALID_BATTLE_STATE_TYPE = RETREAT,
            DEFEAT = WINNER
        }
  
        /// <summary>
        /// Ranking result attached to either side of an EndBattle; the two ELO fields are required,
        /// the rest optional.
        /// </summary>
        [global::System.Serializable, ProtoContract(Name=@"RankingOutcome")]
        public class RankingOutcome : IExtensible
        {
            /// <summary>
            /// TwosComplement, unlike deltaELO, so a negative value here would take ten bytes.
            /// </summary>
            private int _currentELO;
            [ProtoMember(1, IsRequired = true, Name=@"currentELO", DataFormat = DataFormat.TwosComplement)]
            public int currentELO
            {
                get { return _currentELO; }
                set { _currentELO = value; }
            }
            /// <summary>
            /// ZigZag keeps negative changes short: -5 encodes as 9 in one byte, where
            /// TwosComplement would need ten.
            /// </summary>
            private int _deltaELO;
            [ProtoMember(2, IsRequired = true, Name=@"deltaELO", DataFormat = DataFormat.ZigZag)]
            public int deltaELO
            {
                get { return _deltaELO; }
                set { _deltaELO = value; }
            }
            /// <summary>
            /// Default is -1, not 0: a value of -1 is omitted and restored by this initializer on
            /// read, while 0 is written explicitly, so callers can tell a stored 0 from the -1
            /// default.
            /// </summary>
            private long _currentLeaguePoints = -1L;
            [DefaultValue(-1L), ProtoMember(3, IsRequired = false, Name=@"currentLeaguePoints", DataFormat = DataFormat.ZigZag)]
            public long currentLeaguePoints
            {
                get { return _currentLeaguePoints; }
                set { _currentLeaguePoints = value; }
            }
            private int _deltaLeaguePoints = default(int);
            [ProtoMember(4, IsRequired = false, Name=@"deltaLeaguePoints", DataFormat = DataFormat.ZigZag), DefaultValue(default(int))]
            public int deltaLeaguePoints
            {
                get { return _deltaLeaguePoints; }
                set { _deltaLeaguePoints = value; }
            }
            /// <summary>
            /// globalRank and leagueRank are TwosComplement longs omitted when zero, so a reader
            /// cannot tell an unset rank from 0.
            /// </summary>
            private long _globalRank = default(long);
            [DefaultValue(default(long)), ProtoMember(5, IsRequired = false, Name=@"globalRank", DataFormat = DataFormat.TwosComplement)]
            public long globalRank
            {
                get { return _globalRank; }
                set { _globalRank = value; }
            }
            private long _leagueRank = default(long);
            [DefaultValue(default(long)), ProtoMember(6, IsRequired = false, Name=@"leagueRank", DataFormat = DataFormat.TwosComplement)]
            public long leagueRank
            {
                get { return _leagueRank; }
                set { _leagueRank = value; }
            }
            private string _currentLeague = "";
            [ProtoMember(7, IsRequired = false, Name=@"currentLeague", DataFormat = DataFormat.Default), DefaultValue("")]
            public string currentLeague
            {
                get { return _currentLeague; }
                set { _currentLeague = value; }
            }
            private ProtoBuf.IExtension extensionObject;
            IExtension IExtensible.GetExtensionObject(bool createIfMissing)
                => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
  
    }

    /// <summary>
    /// code is required and always written; message is omitted when empty and reads back as empty,
    /// not null.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Error")]
    public class Error : IExtensible
    {
        private int _code;
        [ProtoMember(1, IsRequired = true, Name=@"code", DataFormat = DataFormat.TwosComplement)]
        public int code
        {
            get { return _code; }
            set { _code = value; }
        }
        private string _message = "";
        [ProtoMember(2, IsRequired = false, Name=@"message", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string message
        {
            get { return _message; }
            set { _message = value; }
        }
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }

    /// <summary>
    /// actionType is required, so START (0) is still written; sku is an optional string omitted
    /// when empty.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Hazard")]
    public class Hazard : IExtensible
    {
        private Hazard.HazardActionType _actionType;
        [ProtoMember(1, IsRequired = true, Name=@"actionType", DataFormat = DataFormat.TwosComplement)]
        public Hazard.HazardActionType actionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }
        private string _sku = "";
        [ProtoMember(2, IsRequired = false, Name=@"sku", DataFormat = DataFormat.Default)]
        [DefaultValue("")]
        public string sku
        {
            get { return _sku; }
            set { _sku = value; }
        }
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

        /// <summary>
        /// Three distinct values: USE_INVENTORY equals START (0), PURCHASE_INVENTORY and ACTION
        /// both equal ACTIVITY (1), and PURCHASE_ROTATION equals END (2).
        /// </summary>
        [ProtoContract(Name=@"HazardActionType")]
        public enum HazardActionType
        {
            
            [ProtoEnum(Name=@"START", Value=0)]
            START = 0,
            
            [ProtoEnum(Name=@"ACTIVITY", Value=1)]
            ACTIVITY = 1,
            
            [ProtoEnum(Name=@"END", Value=2)]
            END = 2,
            USE_INVENTORY = START,
            PURCHASE_INVENTORY = ACTIVITY,
            PURCHASE_ROTATION = END,
            ACTION = ACTIVITY
        }
  
    }

    /// <summary>
    /// Envelope for every exchange: type is required, and the payload slots at tags 4, 5 and 7 to
    /// 13 hold one sub-message each; no member uses tag 6, so any tag 6 data lands in the extension
    /// object.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Message")]
    public class Message : IExtensible
    {
        /// <summary>
        /// Optional and omitted when 0, so a reader cannot tell an absent userId from 0.
        /// </summary>
        private long _userId = default(long);
        [DefaultValue(default(long)), ProtoMember(1, IsRequired = false, Name=@"userId", DataFormat = DataFormat.TwosComplement)]
        public long userId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        /// <summary>
        /// Required, so it is written even for AUTH, whose value 0 would otherwise be skipped as a
        /// default.
        /// </summary>
        private Message.MessageType _type;
        [ProtoMember(2, IsRequired = true, Name=@"type", DataFormat = DataFormat.TwosComplement)]
        public Message.MessageType type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Getter-only list that protobuf-net appends to on read; callers add Delta records rather
        /// than assigning a new list, and an empty list writes nothing.
        /// </summary>
        private readonly List<Delta> _deltaState = new List<Delta>();
        [ProtoMember(3, DataFormat = DataFormat.Default, Name="deltaState")]
        public List<Delta> deltaState
        {
            get { return _deltaState; }
        }
        /// <summary>
        /// Declared before tags 4 to 13 but numbered 14; declaration order has no effect on the
        /// wire, only the tag.
        /// </summary>
        private string _echo = "";
        [ProtoMember(14, IsRequired = false, Name=@"echo", DataFormat = DataFormat.Default), DefaultValue("")]
        public string echo
        {
            get { return _echo; }
            set { _echo = value; }
        }
        /// <summary>
        /// TwosComplement int omitted when 0.
        /// </summary>
        private int _messageCount = default(int);
        [ProtoMember(15, IsRequired = false, Name=@"messageCount", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
        public int messageCount
        {
            get { return _messageCount; }
            set { _messageCount = value; }
        }
        /// <summary>
        /// Each sub-message slot defaults to null and writes nothing while null; whether a slot is
        /// set is independent of the type field, so readers should null-check the slot they expect.
        /// </summary>
        private Auth _auth = null;
        [ProtoMember(4, IsRequired = false, Name=@"auth", DataFormat = DataFormat.Default), DefaultValue(null)]
        public Auth auth
        {
            get { return _auth; }
            set { _auth = value; }
        }
        private Versus _vs = null;
        [DefaultValue(null), ProtoMember(5, IsRequired = false, Name=@"vs", DataFormat = DataFormat.Default)]
        public Versus vs
        {
            get { return _vs; }
            set { _vs = value; }
        }
        private Sync _sync = null;
        [ProtoMember(7, IsRequired = false, Name=@"sync", DataFormat = DataFormat.Default), DefaultValue(null)]
        public Sync sync
        {
            get { return _sync; }
            set { _sync = value; }
        }
        private TargetedAction _targeted = null;
        [ProtoMember(8, IsRequired = false, Name=@"targeted", DataFormat = DataFormat.Default), DefaultValue(null)]
        public TargetedAction targeted
        {
            get { return _targeted; }
            set { _targeted = value; }
        }
        private Action _action = null;
        [ProtoMember(9, IsRequired = false, Name=@"action", DataFormat = DataFormat.Default), DefaultValue(null)]
        public Action action
        {
            get { return _action; }
            set { _action = value; }
        }
        private EndBattle _endBattle = null;
        [ProtoMember(10, IsRequired = false, Name=@"endBattle", DataFormat = DataFormat.Default), DefaultValue(null)]
        public EndBattle endBattle
        {
            get { return _endBattle; }
            set { _endBattle = value; }
        }
        private Error _error = null;
        [DefaultValue(null), ProtoMember(11, IsRequired = false, Name=@"error", DataFormat = DataFormat.Default)]
        public Error error
        {
            get { return _error; }
            set { _error = value; }
        }
        private Delayed _delayed = null;
        [ProtoMember(12, IsRequired = false, Name=@"delayed", DataFormat = DataFormat.Default), DefaultValue(null)]
        public Delayed delayed
        {
            get { return _delayed; }
            set { _delayed = value; }
        }
        private Hazard _hazard = null;
        [ProtoMember(13, IsRequired = false, Name=@"hazard", DataFormat = DataFormat.Default), DefaultValue(null)]
        public Hazard hazard
        {
            get { return _hazard; }
            set { _hazard = value; }
        }
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);

        /// <summary>
        /// Fifteen distinct values, 0 to 14, carry ProtoEnum attributes; the names after them are
        /// aliases, so RANKINGS and NquestPing both equal PING (14) and INVALID_MESSAGE_TYPE equals
        /// READY (2).
        /// </summary>
        [ProtoContract(Name=@"MessageType")]
        public enum MessageType
        {
            
            [ProtoEnum(Name=@"AUTH", Value=0)]
            AUTH = 0,
            
            [ProtoEnum(Name=@"VERSUS", Value=1)]
            VERSUS = 1,
            
            [ProtoEnum(Name=@"READY", Value=2)]
            READY = 2,
            
            [ProtoEnum(Name=@"START_BATTLE", Value=3)]
            START_BATTLE = 3,
            
            [ProtoEnum(Name=@"END_BATTLE", Value=4)]
            END_BATTLE = 4,
            
            [ProtoEnum(Name=@"LOAD_PLAYER", Value=5)]
            LOAD_PLAYER = 5,
            
            [ProtoEnum(Name=@"SYNC", Value=6)]
            SYNC = 6,
            
            [ProtoEnum(Name=@"ACTION", Value=7)]
            ACTION = 7,
            
            [ProtoEnum(Name=@"TARGETED_ACTION", Value=8)]
            TARGETED_ACTION = 8,
            
            [ProtoEnum(Name=@"ERROR", Value=9)]
            ERROR = 9,
            
            [ProtoEnum(Name=@"DELAYED", Value=10)]
            DELAYED = 10,
            
            [ProtoEnum(Name=@"SEARCH", Value=11)]
            SEARCH = 11,
            
            [ProtoEnum(Name=@"ECHO", Value=12)]
            ECHO = 12,
            
            [ProtoEnum(Name=@"HAZARD", Value=13)]
            HAZARD = 13,
            
            [ProtoEnum(Name=@"PING", Value=14)]
            PING = 14,
            /// <summary>
            /// Only the integer travels on the wire, so a message built with MATCH_FOUND arrives as
            /// 1 and compares equal to VERSUS and VS alike.
            /// </summary>
            VS = VERSUS,
            SYNC_PING = SYNC,
            INVALID_MESSAGE_TYPE = READY,
            DELTA = START_BATTLE,
            TAUNT = LOAD_PLAYER,
            ACHIEVEMENT = SEARCH,
            RANKINGS = PING,
            NquestPing = PING,
            NquestAuth = AUTH,
            NquestSearch = SEARCH,
            NquestSync = SYNC,
            MATCH_FOUND = VERSUS,
            START_FIGHT = START_BATTLE,
            SCENE_READY = READY,
            DELAYED_ACTION = DELAYED
        }
  
    }

    /// <summary>
    /// syncId is required and always written; ping is an optional long omitted when 0.
    /// </summary>
    [global::System.Serializable, ProtoContract(Name=@"Sync")]
    public class Sync : IExtensible
    {
        private int _syncId;
        [ProtoMember(1, IsRequired = true, Name=@"syncId", DataFormat = DataFormat.TwosComplement)]
        public int syncId
        {
            get { return _syncId; }
            set { _syncId = value; }
        }
        /// <summary>
        /// TwosComplement long, so a negative ping would take ten bytes; 0 is skipped and reads
        /// back as 0.
        /// </summary>
        private long _ping = default(long);
        [ProtoMember(2, IsRequired = false, Name=@"ping", DataFormat = DataFormat.TwosComplement), DefaultValue(default(long))]
        public long ping
        {
            get { return _ping; }
            set { _ping = value; }
        }
        /// <summary>
        /// Same lazily created unknown-tag buffer as the other contracts, so fields this class does
        /// not declare survive a round trip.
        /// </summary>
        private ProtoBuf.IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
  }
}
