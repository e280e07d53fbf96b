/*
 * Defines protobuf-net message types for a game: a response-code enum, an action message that
 * names a subject, a target and a target user with a status, and a Versus message that describes
 * an opponent. Both classes implement IExtensible, so fields the contract does not know are kept
 * in extensionObject while a message is read and are written back out when it is serialized. Each
 * optional field's initializer matches its DefaultValue attribute, which lets protobuf-net leave
 * it off the wire while it holds that value.
 */
using System;
using ProtoBuf;

namespace GameMessage
{
    /// <summary>
    /// Codes go on the wire as the varint of their number. The ProtoEnum attributes name the eight
    /// distinct codes 0 to 7.
    /// </summary>
    [ProtoContract(Name = @"ActionResponseCode")]
    public enum ActionResponseCode
    {

        [ProtoEnum(Name = @"OK", Value = 0)]
        OK = 0,
        [ProtoEnum(Name = @"DESTROYED", Value = 1)]
        DESTROYED = 1,
        [ProtoEnum(Name = @"STUNNED", Value = 2)]
        STUNNED = 2,
        [ProtoEnum(Name = @"NO_ENERGY", Value = 3)]
        NO_ENERGY = 3,
        [ProtoEnum(Name = @"NOT_CHARGED", Value = 4)]
        NOT_CHARGED = 4,
        [ProtoEnum(Name = @"INVALID_SUBJECT", Value = 5)]
        INVALID_SUBJECT = 5,
        [ProtoEnum(Name = @"INVALID_TARGET", Value = 6)]
        INVALID_TARGET = 6,
        [ProtoEnum(Name = @"NOT_ENOUGH_HP", Value = 7)]
        NOT_ENOUGH_HP = 7,
        /// <summary>
        /// These second names reuse existing numbers rather than adding codes. For example
        /// RESPONSE_ALREADY_ACTIVE equals DESTROYED, both 1, so a decoded 1 compares equal to
        /// either name, and ToString may print either.
        /// </summary>
        ACCEPTED = OK,
        RESPONSE_INSUFFICIENT_ENERGY = NO_ENERGY,
        RESPONSE_ILLEGAL_TARGET = INVALID_TARGET,
        RESPONSE_ALREADY_ACTIVE = DESTROYED,
        RESPONSE_TARGET_ALREADY_SET = STUNNED,
        RESPONSE_INVALID_BATTLE_STATE = NOT_CHARGED,
        RESPONSE_INVALID_BEFORE_HIT = INVALID_SUBJECT,
        RESPONSE_BAD_SPECIAL_COMBO = NOT_ENOUGH_HP
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"TargetedAction")]
    public class TargetedAction : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// ZigZag keeps small negative ids short: -1 is encoded as 1 and 1 as 2. Because the field
        /// is required, it is written even when it is 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"subjectId", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
        public int subjectId
        {
            get { return _subjectId; }
            set { _subjectId = value; }
        }
        private int _subjectId;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"targetId", DataFormat = global::ProtoBuf.DataFormat.ZigZag), global::System.ComponentModel.DefaultValue(default(int))]
        public int targetId
        {
            get { return _targetId; }
            set { _targetId = value; }
        }
        private int _targetId = default(int);
        /// <summary>
        /// With TwosComplement, a negative long takes a ten-byte varint. The field is required, so
        /// it is always written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"targetUserId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long targetUserId
        {
            get { return _targetUserId; }
            set { _targetUserId = value; }
        }
        private long _targetUserId;
        /// <summary>
        /// Both the initializer and DefaultValue give OK, so an OK status is left off the wire, and
        /// a message without field 4 reads back as OK.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"status", DataFormat = global::ProtoBuf.DataFormat.TwosComplement), global::System.ComponentModel.DefaultValue(ActionResponseCode.OK)]
        public ActionResponseCode status
        {
            get { return _status; }
            set { _status = value; }
        }
        private ActionResponseCode _status = ActionResponseCode.OK;
        /// <summary>
        /// Holds unknown fields for GetExtensionObject. Extensible creates it on demand only when
        /// createIfMissing is true.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"Versus")]
    public class Versus : global::ProtoBuf.IExtensible
    {
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name;
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"shipConfig", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string shipConfig
        {
            get { return _shipConfig; }
            set { _shipConfig = value; }
        }
        private string _shipConfig;
        /// <summary>
        /// False is both the initializer and the DefaultValue, so a false flag is not written and a
        /// missing field reads back as false.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"bot", DataFormat = global::ProtoBuf.DataFormat.Default), global::System.ComponentModel.DefaultValue(default(bool))]
        public bool bot
        {
            get { return _bot; }
            set { _bot = value; }
        }
        private bool _bot = default(bool);
        /// <summary>
        /// The initializer "" matches DefaultValue(""). An empty string is therefore skipped on
        /// write, and an absent field decodes as "" rather than null. The same holds for fbid
        /// below.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"ticket", DataFormat = global::ProtoBuf.DataFormat.Default), global::System.ComponentModel.DefaultValue("")]
        public string ticket
        {
            get { return _ticket; }
            set { _ticket = value; }
        }
        private string _ticket = "";
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"fbid", DataFormat = global::ProtoBuf.DataFormat.Default), global::System.ComponentModel.DefaultValue("")]
        public string fbid
        {
            get { return _fbid; }
            set { _fbid = value; }
        }
        private string _fbid = "";
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

}
