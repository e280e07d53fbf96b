/*
 * Encodes and decodes the GameMessage protocol-buffer types through protobuf-net, with explicit
 * per-field code rather than reflection. MySerializer is a TypeModel whose knownTypes array gives
 * each of 20 types a key equal to its index; protobuf-net calls GetKeyImpl to turn a Type into
 * that key, then Serialize or Deserialize, which switch on the key and hand off to one private
 * static Write or Read overload per type. Message is the outer envelope, and its Write and Read
 * recurse into the Delta, Auth, Versus, Sync, TargetedAction, Action, EndBattle, Error, Delayed
 * and Hazard overloads inside length-prefixed sub-items. Apart from the static type table the
 * class keeps no state, so each call's progress lives in the ProtoWriter or ProtoReader it is
 * given.
 */
using ProtoBuf.Meta;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds no instance fields. Every Write and Read is static and works only on its arguments, so one
/// instance can serve many readers and writers at once. Each Write overload and the Read overload
/// for the same type must agree on field numbers and wire types, or a round trip will misread data.
/// </summary>
public sealed class MySerializer : TypeModel
{
    /// <summary>
    /// The position of each entry is its key: GetKeyImpl returns the index, and the case labels in
    /// Serialize and Deserialize are hard-coded to the same indexes. Inserting, removing or
    /// reordering an entry shifts every later key, so both switches must be renumbered to match,
    /// for example Message at index 15 pairs with case 15.
    /// </summary>
    private static readonly Type[] knownTypes = new Type[] {
#pragma warning disable RECS0006
      typeof(GameMessage.Action)
      , typeof(GameMessage.ActionResponseCode)
      , typeof(GameMessage.Auth)
      , typeof(GameMessage.Delayed)
      , typeof(GameMessage.Delayed.DelayedOrigin)
      , typeof(GameMessage.Delta)
      , typeof(GameMessage.Delta.CancelledDamage)
      , typeof(GameMessage.Delta.SystemDelta)
      , typeof(GameMessage.Delta.SystemFlag)
      , typeof(GameMessage.EndBattle)
      , typeof(GameMessage.EndBattle.BattleStateType)
      , typeof(GameMessage.EndBattle.RankingOutcome)
      , typeof(GameMessage.Error)
      , typeof(GameMessage.Hazard)
      , typeof(GameMessage.Hazard.HazardActionType)
      , typeof(GameMessage.Message)
      , typeof(GameMessage.Message.MessageType)
      , typeof(GameMessage.Sync)
      , typeof(GameMessage.TargetedAction)
      , typeof(GameMessage.Versus)
#pragma warning restore RECS0006
};
    /// <summary>
    /// Writes an Action's fields into the current message body. Field 1 is always written and field
    /// 2 is written only when non-default, then any unknown fields captured on read are replayed.
    /// The caller (Message's Write, or Serialize at key 0) has already opened the sub-item or root,
    /// so this method writes no length itself.
    /// </summary>
    private static void Write(GameMessage.Action value, ProtoBuf.ProtoWriter dest)
    {
        // Only the exact Action type is accepted. A subclass could carry fields this fixed layout
        // cannot encode, so ThrowUnexpectedSubtype raises an error instead of silently dropping
        // them.
        if (value.GetType() != typeof(GameMessage.Action))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Action), value.GetType());
        }
        #pragma warning disable IDE1006
        // subjectId goes out as a plain Variant even when it is 0. Plain Variant does not zigzag
        // negatives, so -1 takes ten bytes on the wire, while 5 takes one; Read must decode it
        // without a SignedVariant hint to match.
        int num = value.subjectId;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(num, dest);
        #pragma warning disable IDE1006
        // status follows the proto3-style rule of leaving out the default: ACCEPTED is not written
        // at all, so a reader that sees no field 2 keeps whatever status the Action constructor
        // gave it.
        GameMessage.ActionResponseCode status = value.status;
        #pragma warning restore IDE1006
        if (status != GameMessage.ActionResponseCode.ACCEPTED)
        {
            // The tag is 0x10, field 2 shifted left three bits with wire type 0. The chain below
            // maps each response code by name to a fixed wire number from 1 to 7, so the wire
            // values do not depend on the C# enum's underlying numbers.
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            if (status == GameMessage.ActionResponseCode.ACCEPTED)
            {
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_INSUFFICIENT_ENERGY)
            {
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_ALREADY_ACTIVE)
            {
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_ILLEGAL_TARGET)
            {
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_TARGET_ALREADY_SET)
            {
                ProtoBuf.ProtoWriter.WriteInt32(4, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_INVALID_BATTLE_STATE)
            {
                ProtoBuf.ProtoWriter.WriteInt32(5, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_INVALID_BEFORE_HIT)
            {
                ProtoBuf.ProtoWriter.WriteInt32(6, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_BAD_SPECIAL_COMBO)
            {
                ProtoBuf.ProtoWriter.WriteInt32(7, dest);
            }
            else
            {
                // A status value that matches none of the named codes, such as an integer cast to
                // the enum, makes ThrowEnumException abort the write.
                ProtoBuf.ProtoWriter.ThrowEnumException(dest, status);
            }
        }
        // Replays any fields that Read stored as extension data, so fields this model does not
        // know still survive a read-then-write round trip.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads Action fields until the reader reports the end of the current message or sub-item. If
    /// value is non-null the fields are merged into it and later duplicates overwrite earlier ones;
    /// if it is null an instance is created lazily on the first field. The method never returns
    /// null, because an empty body still yields a new Action.
    /// </summary>
    private static GameMessage.Action Read(GameMessage.Action value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        // ReadFieldHeader returns 0 at the end of the stream or at the end of the length-limited
        // sub-item the caller opened, which is what stops the loop.
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                // Creation is deferred until a field arrives, and NoteObject registers the new
                // instance with the reader's object tracking before any field is assigned to it.
                if (value == null)
                {
                    GameMessage.Action action1 = new GameMessage.Action();
                    ProtoBuf.ProtoReader.NoteObject(action1, source);
                    value = action1;
                }
                #pragma warning disable IDE1006
                // Read without a Hint, so this is a plain varint; it pairs with the Variant wire
                // type that Write uses for field 1.
                value.subjectId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Action action2 = new GameMessage.Action();
                    ProtoBuf.ProtoReader.NoteObject(action2, source);
                    value = action2;
                }
                GameMessage.Action action3 = value;
                // The raw integer is read first and then mapped by the switch below. For example,
                // a wire value of 3 becomes RESPONSE_ILLEGAL_TARGET, and 8 or -1 reach the default
                // branch.
                int num = source.ReadInt32();
                GameMessage.ActionResponseCode actionResponseCode;
                switch (num)
                {
                    case 0:
                        actionResponseCode = GameMessage.ActionResponseCode.ACCEPTED;
                        break;
                    case 1:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_INSUFFICIENT_ENERGY;
                        break;
                    case 2:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_ALREADY_ACTIVE;
                        break;
                    case 3:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_ILLEGAL_TARGET;
                        break;
                    case 4:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_TARGET_ALREADY_SET;
                        break;
                    case 5:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_INVALID_BATTLE_STATE;
                        break;
                    case 6:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_INVALID_BEFORE_HIT;
                        break;
                    case 7:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_BAD_SPECIAL_COMBO;
                        break;
                    default:
                        // ThrowEnumException throws, so the default assignment on the next line
                        // exists only to satisfy C# definite-assignment rules and is never stored
                        // in status.
                        source.ThrowEnumException(typeof(GameMessage.ActionResponseCode), num);
                        actionResponseCode = default(GameMessage.ActionResponseCode);
                        break;
                }
                action3.status = actionResponseCode;
                continue;
            }
            // Any field number other than 1 or 2 reaches this point. The object is still created
            // first, because the unknown bytes must be attached to an instance.
            if (value == null)
            {
                GameMessage.Action action4 = new GameMessage.Action();
                ProtoBuf.ProtoReader.NoteObject(action4, source);
                value = action4;
            }
            // Copies the unrecognised field's raw bytes into the value's IExtensible store, where
            // Write's AppendExtensionData later emits them again.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // An empty body, with no fields before the end marker, never enters the loop, so a fresh
        // Action is made here to keep the no-null result.
        if (value == null)
        {
            GameMessage.Action action5 = new GameMessage.Action();
            ProtoBuf.ProtoReader.NoteObject(action5, source);
            value = action5;
        }
        return value;
    }

    /// <summary>
    /// Writes a bare ActionResponseCode as field 1, varint. Serialize uses it at key 1 when the
    /// enum itself is the root value; for example RESPONSE_ALREADY_ACTIVE produces the bytes 0x08
    /// 0x02. Unlike the status field inside Action, ACCEPTED is written here too, as 0x08 0x00.
    /// </summary>
    private static void Write(GameMessage.ActionResponseCode value, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        if (value == GameMessage.ActionResponseCode.ACCEPTED)
        {
            ProtoBuf.ProtoWriter.WriteInt32(0, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_INSUFFICIENT_ENERGY)
        {
            ProtoBuf.ProtoWriter.WriteInt32(1, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_ALREADY_ACTIVE)
        {
            ProtoBuf.ProtoWriter.WriteInt32(2, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_ILLEGAL_TARGET)
        {
            ProtoBuf.ProtoWriter.WriteInt32(3, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_TARGET_ALREADY_SET)
        {
            ProtoBuf.ProtoWriter.WriteInt32(4, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_INVALID_BATTLE_STATE)
        {
            ProtoBuf.ProtoWriter.WriteInt32(5, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_INVALID_BEFORE_HIT)
        {
            ProtoBuf.ProtoWriter.WriteInt32(6, dest);
        }
        else if (value == GameMessage.ActionResponseCode.RESPONSE_BAD_SPECIAL_COMBO)
        {
            ProtoBuf.ProtoWriter.WriteInt32(7, dest);
        }
        else
        {
            // A value outside the eight named codes stops the write with an enum exception instead
            // of emitting an unmapped number.
            ProtoBuf.ProtoWriter.ThrowEnumException(dest, value);
        }
    }

    /// <summary>
    /// Reads one Int32 at the reader's current position and maps it by the same numbers the Write
    /// overload uses. The value parameter is only there to select this overload and is not
    /// consulted.
    /// </summary>
    private static GameMessage.ActionResponseCode Read(GameMessage.ActionResponseCode value, ProtoBuf.ProtoReader source)
    {
        int fieldValue = source.ReadInt32();
        switch (fieldValue)
        {
            case 0:
                return GameMessage.ActionResponseCode.ACCEPTED;
            case 1:
                return GameMessage.ActionResponseCode.RESPONSE_INSUFFICIENT_ENERGY;
            case 2:
                return GameMessage.ActionResponseCode.RESPONSE_ALREADY_ACTIVE;
            case 3:
                return GameMessage.ActionResponseCode.RESPONSE_ILLEGAL_TARGET;
            case 4:
                return GameMessage.ActionResponseCode.RESPONSE_TARGET_ALREADY_SET;
            case 5:
                return GameMessage.ActionResponseCode.RESPONSE_INVALID_BATTLE_STATE;
            case 6:
                return GameMessage.ActionResponseCode.RESPONSE_INVALID_BEFORE_HIT;
            case 7:
                return GameMessage.ActionResponseCode.RESPONSE_BAD_SPECIAL_COMBO;
            default:
                // The throw always happens for an unmapped number, so the following return of
                // default is never reached at run time.
                source.ThrowEnumException(typeof(GameMessage.ActionResponseCode), fieldValue);
                return default(GameMessage.ActionResponseCode);
        }
    }

    /// <summary>
    /// Writes an Auth's six string fields, numbers 1 to 6, all as length-delimited strings. token
    /// is written whenever it is non-null, even when it is an empty string. The other five are also
    /// skipped when empty, so they appear on the wire only with content.
    /// </summary>
    private static void Write(GameMessage.Auth value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Auth))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Auth), value.GetType());
        }
        #pragma warning disable IDE1006
        string str = value.token;
        #pragma warning restore IDE1006
        // Only null suppresses token: an empty token still produces the two bytes 0x0A 0x00, a tag
        // followed by length 0.
        if (str != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(str, dest);
        }
        #pragma warning disable IDE1006
        string ticket = value.ticket;
        #pragma warning restore IDE1006
        // For these optional strings, null and "" are treated alike and neither is written, so a
        // reader cannot tell which of the two the sender held.
        if (ticket != null && !(ticket == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(ticket, dest);
        }
        #pragma warning disable IDE1006
        string platform = value.platform;
        #pragma warning restore IDE1006
        if (platform != null && !(platform == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(platform, dest);
        }
        #pragma warning disable IDE1006
        string clientBuild = value.clientBuild;
        #pragma warning restore IDE1006
        if (clientBuild != null && !(clientBuild == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(clientBuild, dest);
        }
        #pragma warning disable IDE1006
        string version = value.version;
        #pragma warning restore IDE1006
        if (version != null && !(version == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(version, dest);
        }
        #pragma warning disable IDE1006
        string model = value.model;
        #pragma warning restore IDE1006
        if (model != null && !(model == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(model, dest);
        }
        // Re-emits unknown fields that were captured when this Auth was read.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Fills or creates an Auth from fields 1 to 6. Each string field overwrites the existing
    /// value, so if a field appears twice the last occurrence wins. Unknown fields go to extension
    /// data, and an empty body still returns a new Auth.
    /// </summary>
    private static GameMessage.Auth Read(GameMessage.Auth value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Auth auth1 = new GameMessage.Auth();
                    ProtoBuf.ProtoReader.NoteObject(auth1, source);
                    value = auth1;
                }
                GameMessage.Auth auth2 = value;
                string str = source.ReadString();
                // A null result leaves token unchanged instead of clearing it; either way the
                // branch moves on to the next header.
                if (str != null)
                {
                    #pragma warning disable IDE1006
                    auth2.token = str;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Auth auth3 = new GameMessage.Auth();
                    ProtoBuf.ProtoReader.NoteObject(auth3, source);
                    value = auth3;
                }
                // Fields 2 through 6 repeat the token pattern, each assigning one property of the
                // same Auth.
                GameMessage.Auth auth4 = value;
                string str = source.ReadString();
                if (str != null)
                {
                    auth4.ticket = str;
                    continue;
                }
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.Auth auth5 = new GameMessage.Auth();
                    ProtoBuf.ProtoReader.NoteObject(auth5, source);
                    value = auth5;
                }
                GameMessage.Auth auth6 = value;
                string str = source.ReadString();
                if (str != null)
                {
                    auth6.platform = str;
                    continue;
                }
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.Auth auth7 = new GameMessage.Auth();
                    ProtoBuf.ProtoReader.NoteObject(auth7, source);
                    value = auth7;
                }
                GameMessage.Auth auth8 = value;
                string str = source.ReadString();
                if (str != null)
                {
                    auth8.clientBuild = str;
                    continue;
                }
                continue;
            }
            if (fieldNumber == 5)
            {
                if (value == null)
                {
                    GameMessage.Auth auth9 = new GameMessage.Auth();
                    ProtoBuf.ProtoReader.NoteObject(auth9, source);
                    value = auth9;
                }
                GameMessage.Auth auth10 = value;
                string str = source.ReadString();
                if (str != null)
                {
                    auth10.version = str;
                    continue;
                }
                continue;
            }
            if (fieldNumber == 6)
            {
                if (value == null)
                {
                    GameMessage.Auth auth11 = new GameMessage.Auth();
                    ProtoBuf.ProtoReader.NoteObject(auth11, source);
                    value = auth11;
                }
                GameMessage.Auth auth12 = value;
                string str = source.ReadString();
                if (str != null)
                {
                    auth12.model = str;
                    continue;
                }
                continue;
            }
            // Any field number outside 1 to 6 arrives here and is kept as extension data after the
            // instance is created.
            if (value == null)
            {
                GameMessage.Auth auth13 = new GameMessage.Auth();
                ProtoBuf.ProtoReader.NoteObject(auth13, source);
                value = auth13;
            }
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // An Auth body with no fields at all returns a new, default Auth.
        if (value == null)
        {
            GameMessage.Auth auth14 = new GameMessage.Auth();
            ProtoBuf.ProtoReader.NoteObject(auth14, source);
            value = auth14;
        }
        return value;
    }

    /// <summary>
    /// Writes a Delayed's four fields. origin (field 1) and targetUserId (field 4) are always
    /// written; subjectId and targetId (fields 2 and 3) are zigzag-encoded and left out when they
    /// are 0.
    /// </summary>
    private static void Write(GameMessage.Delayed value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Delayed))
        {
            // Subclasses of Delayed are rejected so that no unencodable state is dropped without
            // notice.
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Delayed), value.GetType());
        }
        #pragma warning disable IDE1006
        GameMessage.Delayed.DelayedOrigin origin = value.origin;
        #pragma warning restore IDE1006
        // The origin tag, 0x08, is written before the switch, so every accepted origin, including
        // UNKNOWN_DELAYED_ORIGIN as 0, yields a tag plus one varint byte.
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        switch (origin)
        {
            case GameMessage.Delayed.DelayedOrigin.UNKNOWN_DELAYED_ORIGIN:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                break;
            case GameMessage.Delayed.DelayedOrigin.TARGETED_HIT:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                break;
            case GameMessage.Delayed.DelayedOrigin.ROOM_DAMAGE_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                break;
            case GameMessage.Delayed.DelayedOrigin.SUSTAINED_DAMAGE_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
                break;
            case GameMessage.Delayed.DelayedOrigin.REGEN_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(4, dest);
                break;
            case GameMessage.Delayed.DelayedOrigin.ROOM_BUFF_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(5, dest);
                break;
            default:
                // An origin outside the six named members throws here, after its tag has already
                // been written to dest.
                ProtoBuf.ProtoWriter.ThrowEnumException(dest, origin);
                break;
        }
        #pragma warning disable IDE1006
        int subjectId = value.subjectId;
        #pragma warning restore IDE1006
        // SignedVariant zigzags the value: 1 becomes 2, -1 becomes 1 and -64 becomes 127, so small
        // negatives stay one byte. A 0 is left out entirely, and Read then keeps the constructor's
        // value.
        if (subjectId != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(subjectId, dest);
        }
        #pragma warning disable IDE1006
        int targetId = value.targetId;
        #pragma warning restore IDE1006
        if (targetId != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(targetId, dest);
        }
        #pragma warning disable IDE1006
        long targetUserId = value.targetUserId;
        #pragma warning restore IDE1006
        // targetUserId is a long sent as a plain Variant with no zero check. For example 300
        // becomes the bytes 0xAC 0x02 after the tag 0x20.
        ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteInt64(targetUserId, dest);
        // Replays fields that were unknown when this Delayed was read.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads Delayed fields 1 to 4 into value, creating it on first use. Fields 2 and 3 must be
    /// hinted as SignedVariant to undo the zigzag that Write applied; field 4 is read as a plain
    /// 64-bit varint.
    /// </summary>
    private static GameMessage.Delayed Read(GameMessage.Delayed value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Delayed delayed1 = new GameMessage.Delayed();
                    ProtoBuf.ProtoReader.NoteObject(delayed1, source);
                    value = delayed1;
                }
                GameMessage.Delayed delayed2 = value;
                // Maps the origin number by name: 0 to 5 become the six DelayedOrigin members, and
                // any other number throws.
                int num = source.ReadInt32();
                GameMessage.Delayed.DelayedOrigin delayedOrigin;
                switch (num)
                {
                    case 0:
                        delayedOrigin = GameMessage.Delayed.DelayedOrigin.UNKNOWN_DELAYED_ORIGIN;
                        break;
                    case 1:
                        delayedOrigin = GameMessage.Delayed.DelayedOrigin.TARGETED_HIT;
                        break;
                    case 2:
                        delayedOrigin = GameMessage.Delayed.DelayedOrigin.ROOM_DAMAGE_OVER_TIME;
                        break;
                    case 3:
                        delayedOrigin = GameMessage.Delayed.DelayedOrigin.SUSTAINED_DAMAGE_OVER_TIME;
                        break;
                    case 4:
                        delayedOrigin = GameMessage.Delayed.DelayedOrigin.REGEN_OVER_TIME;
                        break;
                    case 5:
                        delayedOrigin = GameMessage.Delayed.DelayedOrigin.ROOM_BUFF_OVER_TIME;
                        break;
                    default:
                        source.ThrowEnumException(typeof(GameMessage.Delayed.DelayedOrigin), num);
                        delayedOrigin = default(GameMessage.Delayed.DelayedOrigin);
                        break;
                }
                #pragma warning disable IDE1006
                delayed2.origin = delayedOrigin;
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Delayed delayed3 = new GameMessage.Delayed();
                    ProtoBuf.ProtoReader.NoteObject(delayed3, source);
                    value = delayed3;
                }
                GameMessage.Delayed delayed4 = value;
                // Hint makes the varint that follows be decoded as zigzag. Without it a wire value
                // of 1 would read as 1 instead of -1.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                delayed4.subjectId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.Delayed delayed5 = new GameMessage.Delayed();
                    ProtoBuf.ProtoReader.NoteObject(delayed5, source);
                    value = delayed5;
                }
                GameMessage.Delayed delayed6 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                // targetId gets the same SignedVariant hint set just before this read, matching
                // Write's encoding of field 3.
                delayed6.targetId = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.Delayed delayed7 = new GameMessage.Delayed();
                    ProtoBuf.ProtoReader.NoteObject(delayed7, source);
                    value = delayed7;
                }
                #pragma warning disable IDE1006
                // No hint here, since targetUserId was written as a plain Variant.
                value.targetUserId = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            // Fields other than 1 to 4 are preserved as extension data.
            if (value == null)
            {
                GameMessage.Delayed delayed8 = new GameMessage.Delayed();
                ProtoBuf.ProtoReader.NoteObject(delayed8, source);
                value = delayed8;
            }
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // An empty Delayed body returns a default instance and never null.
        if (value == null)
        {
            GameMessage.Delayed delayed9 = new GameMessage.Delayed();
            ProtoBuf.ProtoReader.NoteObject(delayed9, source);
            value = delayed9;
        }
        return value;
    }

    /// <summary>
    /// Writes a bare DelayedOrigin as field 1, varint, for key 4 in Serialize. For example
    /// ROOM_BUFF_OVER_TIME gives the bytes 0x08 0x05.
    /// </summary>
    private static void Write(GameMessage.Delayed.DelayedOrigin value, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        switch (value)
        {
            case GameMessage.Delayed.DelayedOrigin.UNKNOWN_DELAYED_ORIGIN:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                return;
            case GameMessage.Delayed.DelayedOrigin.TARGETED_HIT:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                return;
            case GameMessage.Delayed.DelayedOrigin.ROOM_DAMAGE_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                return;
            case GameMessage.Delayed.DelayedOrigin.SUSTAINED_DAMAGE_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
                return;
            case GameMessage.Delayed.DelayedOrigin.REGEN_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(4, dest);
                return;
            case GameMessage.Delayed.DelayedOrigin.ROOM_BUFF_OVER_TIME:
                ProtoBuf.ProtoWriter.WriteInt32(5, dest);
                return;
        }
        // Reached only when no case returned, that is for a value outside the six members, and it
        // throws.
        ProtoBuf.ProtoWriter.ThrowEnumException(dest, value);
    }

    /// <summary>
    /// Reads one Int32 and maps 0 to 5 onto the six DelayedOrigin members. The value argument only
    /// selects this overload.
    /// </summary>
    private static GameMessage.Delayed.DelayedOrigin Read(GameMessage.Delayed.DelayedOrigin value, ProtoBuf.ProtoReader source)
    {
        int fieldValue = source.ReadInt32();
        switch (fieldValue)
        {
            case 0:
                return GameMessage.Delayed.DelayedOrigin.UNKNOWN_DELAYED_ORIGIN;
            case 1:
                return GameMessage.Delayed.DelayedOrigin.TARGETED_HIT;
            case 2:
                return GameMessage.Delayed.DelayedOrigin.ROOM_DAMAGE_OVER_TIME;
            case 3:
                return GameMessage.Delayed.DelayedOrigin.SUSTAINED_DAMAGE_OVER_TIME;
            case 4:
                return GameMessage.Delayed.DelayedOrigin.REGEN_OVER_TIME;
            case 5:
                return GameMessage.Delayed.DelayedOrigin.ROOM_BUFF_OVER_TIME;
            default:
                // Unknown numbers throw, so the return of default after this call is never
                // reached.
                source.ThrowEnumException(typeof(GameMessage.Delayed.DelayedOrigin), fieldValue);
                return default(GameMessage.Delayed.DelayedOrigin);
        }
    }

    /// <summary>
    /// Writes one Delta: a userId that is always present, zigzagged integers that are left out when
    /// 0, four repeated nested lists and an optional nextSpecial string. Fields go out in number
    /// order 1 to 12, followed by any replayed extension data.
    /// </summary>
    private static void Write(GameMessage.Delta value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Delta))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Delta), value.GetType());
        }
        #pragma warning disable IDE1006
        long userId = value.userId;
        #pragma warning restore IDE1006
        // userId is sent even when 0, as a plain Variant long, so the field is always present.
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteInt64(userId, dest);
        #pragma warning disable IDE1006
        int energy = value.energy;
        #pragma warning restore IDE1006
        // energy is zigzagged, so -3 goes out as 5 in one byte. A value of 0 is left out, and the
        // reader keeps the constructor's value.
        if (energy != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(energy, dest);
        }
        #pragma warning disable IDE1006
        int shipHp = value.shipHp;
        #pragma warning restore IDE1006
        // shipHp uses the same rule. Zigzag doubles positives, so 100 goes out as 200, which needs
        // two varint bytes instead of one.
        if (shipHp != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(shipHp, dest);
        }
        #pragma warning disable IDE1006
        List<GameMessage.Delta.SystemDelta> roomsHp = value.roomsHp;
        #pragma warning restore IDE1006
        // A null list writes nothing. For a non-null list each element gets its own tag 0x22,
        // field 4 length-delimited, so an empty list also writes nothing.
        if (roomsHp != null)
        {
            foreach (GameMessage.Delta.SystemDelta systemDelta in roomsHp)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, dest);
                // StartSubItem reserves the length prefix and EndSubItem fills it in once the
                // nested SystemDelta is written. The same token must be passed back, and the pair
                // must close before the next element opens.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(systemDelta, dest);
                Write(systemDelta, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
        #pragma warning disable IDE1006
        List<GameMessage.Delta.SystemDelta> dronesHp = value.dronesHp;
        #pragma warning restore IDE1006
        if (dronesHp != null)
        {
            // dronesHp follows the same per-element pattern under field 5, tag 0x2A.
            foreach (GameMessage.Delta.SystemDelta systemDelta in dronesHp)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(systemDelta, dest);
                Write(systemDelta, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
        #pragma warning disable IDE1006
        List<GameMessage.Delta.SystemFlag> stunned = value.stunned;
        #pragma warning restore IDE1006
        if (stunned != null)
        {
            // Each stunned flag becomes its own field-6 sub-message, encoded by the SystemFlag
            // overload.
            foreach (GameMessage.Delta.SystemFlag systemFlag in stunned)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(systemFlag, dest);
                Write(systemFlag, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
        #pragma warning disable IDE1006
        // shield, flare, maxShield and maxFlare (fields 7 to 10) all use SignedVariant and are
        // left out when 0.
        int shield = value.shield;
        #pragma warning restore IDE1006
        if (shield != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(shield, dest);
        }
        #pragma warning disable IDE1006
        int flare = value.flare;
        #pragma warning restore IDE1006
        if (flare != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(flare, dest);
        }
        #pragma warning disable IDE1006
        int maxShield = value.maxShield;
        #pragma warning restore IDE1006
        if (maxShield != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(maxShield, dest);
        }
        #pragma warning disable IDE1006
        int maxFlare = value.maxFlare;
        #pragma warning restore IDE1006
        if (maxFlare != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(maxFlare, dest);
        }
        #pragma warning disable IDE1006
        List<GameMessage.Delta.CancelledDamage> cancelled = value.cancelled;
        #pragma warning restore IDE1006
        if (cancelled != null)
        {
            // Cancelled-damage entries go out as repeated field 11, tag 0x5A, one length-prefixed
            // CancelledDamage each.
            foreach (GameMessage.Delta.CancelledDamage cancelledDamage in cancelled)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(cancelledDamage, dest);
                Write(cancelledDamage, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
        #pragma warning disable IDE1006
        string nextSpecial = value.nextSpecial;
        #pragma warning restore IDE1006
        // nextSpecial is field 12, tag 0x62. Null and "" are both left out.
        if (nextSpecial != null && !(nextSpecial == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(nextSpecial, dest);
        }
        // Replays unknown fields captured when this Delta was read.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads a Delta field by field, creating it on first use. Scalars overwrite; repeated fields
    /// 4, 5, 6 and 11 read one or more consecutive nested entries per visit; field 12 sets
    /// nextSpecial. Other numbers go to extension data, and the result is never null.
    /// </summary>
    private static GameMessage.Delta Read(GameMessage.Delta value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Delta delta1 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta1, source);
                    value = delta1;
                }
                #pragma warning disable IDE1006
                // userId is read as a plain varint long, matching Write's Variant encoding.
                value.userId = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Delta delta2 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta2, source);
                    value = delta2;
                }
                GameMessage.Delta delta3 = value;
                // This hint must come before ReadInt32 so the zigzag written for energy is
                // reversed, turning wire 5 back into -3.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                delta3.energy = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.Delta delta4 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta4, source);
                    value = delta4;
                }
                GameMessage.Delta delta5 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                delta5.shipHp = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.Delta delta6 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta6, source);
                    value = delta6;
                }
                // Entries are gathered into list1, which is the existing roomsHp when one is
                // present.
                List<GameMessage.Delta.SystemDelta> list1 = value.roomsHp ?? new List<GameMessage.Delta.SystemDelta>();
                // FieldNumber is the number of the header just read (4 here); it is kept so the
                // loop below consumes only entries that carry that same number.
                int num = source.FieldNumber;
                // Each pass opens one length-limited sub-item, reads a SystemDelta from a fresh
                // null so it is always new, closes the sub-item and appends it. The loop continues
                // while TryReadFieldHeader finds another field-4 header right away; otherwise the
                // next header is left for the outer loop to read.
                do
                {
                    List<GameMessage.Delta.SystemDelta> listLocal1 = list1;
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    GameMessage.Delta.SystemDelta systemDelta = Read((GameMessage.Delta.SystemDelta)null, source);
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                    listLocal1.Add(systemDelta);
                }
                while (source.TryReadFieldHeader(num));
                continue;
            }
            if (fieldNumber == 5)
            {
                if (value == null)
                {
                    GameMessage.Delta delta7 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta7, source);
                    value = delta7;
                }
                // dronesHp is read exactly like roomsHp, with field 5 as the repeat key.
                List<GameMessage.Delta.SystemDelta> list2 = value.dronesHp ?? new List<GameMessage.Delta.SystemDelta>();
                int num = source.FieldNumber;
                do
                {
                    List<GameMessage.Delta.SystemDelta> listLocal2 = list2;
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    GameMessage.Delta.SystemDelta systemDelta = Read((GameMessage.Delta.SystemDelta)null, source);
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                    listLocal2.Add(systemDelta);
                }
                while (source.TryReadFieldHeader(num));
                continue;
            }
            if (fieldNumber == 6)
            {
                if (value == null)
                {
                    GameMessage.Delta delta8 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta8, source);
                    value = delta8;
                }
                // Stunned flags (field 6) are read as SystemFlag sub-messages until a header with
                // a different number appears.
                List<GameMessage.Delta.SystemFlag> list3 = value.stunned ?? new List<GameMessage.Delta.SystemFlag>();
                int num = source.FieldNumber;
                do
                {
                    List<GameMessage.Delta.SystemFlag> listLocal3 = list3;
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    GameMessage.Delta.SystemFlag systemFlag = Read((GameMessage.Delta.SystemFlag)null, source);
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                    listLocal3.Add(systemFlag);
                }
                while (source.TryReadFieldHeader(num));
                continue;
            }
            if (fieldNumber == 7)
            {
                if (value == null)
                {
                    GameMessage.Delta delta9 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta9, source);
                    value = delta9;
                }
                GameMessage.Delta delta10 = value;
                // shield and the three fields after it are zigzag-decoded, each with its own Hint
                // call, mirroring Write's SignedVariant.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                delta10.shield = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 8)
            {
                if (value == null)
                {
                    GameMessage.Delta delta11 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta11, source);
                    value = delta11;
                }
                GameMessage.Delta delta12 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                delta12.flare = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 9)
            {
                if (value == null)
                {
                    GameMessage.Delta delta13 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta13, source);
                    value = delta13;
                }
                GameMessage.Delta delta14 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                delta14.maxShield = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 10)
            {
                if (value == null)
                {
                    GameMessage.Delta delta15 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta15, source);
                    value = delta15;
                }
                GameMessage.Delta delta16 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                delta16.maxFlare = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 11)
            {
                if (value == null)
                {
                    GameMessage.Delta delta17 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta17, source);
                    value = delta17;
                }
                // CancelledDamage entries (field 11) use the same consecutive-entry loop as the
                // other lists.
                List<GameMessage.Delta.CancelledDamage> list4 = value.cancelled ?? new List<GameMessage.Delta.CancelledDamage>();
                int num = source.FieldNumber;
                do
                {
                    List<GameMessage.Delta.CancelledDamage> listLocal4 = list4;
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    GameMessage.Delta.CancelledDamage cancelledDamage = Read((GameMessage.Delta.CancelledDamage)null, source);
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                    listLocal4.Add(cancelledDamage);
                }
                while (source.TryReadFieldHeader(num));
                continue;
            }
            if (fieldNumber == 12)
            {
                if (value == null)
                {
                    GameMessage.Delta delta18 = new GameMessage.Delta();
                    ProtoBuf.ProtoReader.NoteObject(delta18, source);
                    value = delta18;
                }
                GameMessage.Delta delta19 = value;
                // nextSpecial is overwritten by each field-12 occurrence, so the last one wins.
                string str = source.ReadString();
                if (str != null)
                {
                    #pragma warning disable IDE1006
                    delta19.nextSpecial = str;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            // Unknown field numbers are kept as extension data on the Delta.
            if (value == null)
            {
                GameMessage.Delta delta20 = new GameMessage.Delta();
                ProtoBuf.ProtoReader.NoteObject(delta20, source);
                value = delta20;
            }
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // A Delta body with no fields still produces a new instance.
        if (value == null)
        {
            GameMessage.Delta delta21 = new GameMessage.Delta();
            ProtoBuf.ProtoReader.NoteObject(delta21, source);
            value = delta21;
        }
        return value;
    }

    /// <summary>
    /// Writes a CancelledDamage's systemId, count and dps as fields 1 to 3. All three are always
    /// written and always zigzagged, so zero values still cost a tag and one byte each.
    /// </summary>
    private static void Write(GameMessage.Delta.CancelledDamage value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Delta.CancelledDamage))
        {
            // Subclasses are rejected before any bytes are written.
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Delta.CancelledDamage), value.GetType());
        }
        #pragma warning disable IDE1006
        int systemId = value.systemId;
        #pragma warning restore IDE1006
        // systemId of -2 goes out as zigzag 3 after the tag 0x08.
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(systemId, dest);
        #pragma warning disable IDE1006
        int count = value.count;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(count, dest);
        #pragma warning disable IDE1006
        int dps = value.dps;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(dps, dest);
        // Replays any extension data read earlier with this CancelledDamage.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads fields 1 to 3 with SignedVariant hints into a CancelledDamage, creating it lazily.
    /// Other fields become extension data, and an empty body gives a new instance.
    /// </summary>
    private static GameMessage.Delta.CancelledDamage Read(GameMessage.Delta.CancelledDamage value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Delta.CancelledDamage cancelledDamage1 = new GameMessage.Delta.CancelledDamage();
                    ProtoBuf.ProtoReader.NoteObject(cancelledDamage1, source);
                    value = cancelledDamage1;
                }
                GameMessage.Delta.CancelledDamage cancelledDamage2 = value;
                // The hint reverses Write's zigzag; a missing hint would turn -2, sent as 3, into
                // 3.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                cancelledDamage2.systemId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Delta.CancelledDamage cancelledDamage3 = new GameMessage.Delta.CancelledDamage();
                    ProtoBuf.ProtoReader.NoteObject(cancelledDamage3, source);
                    value = cancelledDamage3;
                }
                GameMessage.Delta.CancelledDamage cancelledDamage4 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                // count is also zigzag-decoded, because Write used SignedVariant for field 2 as
                // well.
                cancelledDamage4.count = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.Delta.CancelledDamage cancelledDamage5 = new GameMessage.Delta.CancelledDamage();
                    ProtoBuf.ProtoReader.NoteObject(cancelledDamage5, source);
                    value = cancelledDamage5;
                }
                GameMessage.Delta.CancelledDamage cancelledDamage6 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                // dps, field 3, is decoded the same way.
                cancelledDamage6.dps = source.ReadInt32();
                continue;
            }
            if (value == null)
            {
                GameMessage.Delta.CancelledDamage cancelledDamage7 = new GameMessage.Delta.CancelledDamage();
                ProtoBuf.ProtoReader.NoteObject(cancelledDamage7, source);
                value = cancelledDamage7;
            }
            // Fields outside 1 to 3 are kept rather than rejected.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.Delta.CancelledDamage cancelledDamage8 = new GameMessage.Delta.CancelledDamage();
            ProtoBuf.ProtoReader.NoteObject(cancelledDamage8, source);
            value = cancelledDamage8;
        }
        return value;
    }

    /// <summary>
    /// Writes a SystemDelta's systemId and hp as zigzagged fields 1 and 2, always present, even at
    /// 0. Delta calls this once per roomsHp and dronesHp entry, inside a sub-item it has already
    /// opened.
    /// </summary>
    private static void Write(GameMessage.Delta.SystemDelta value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Delta.SystemDelta))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Delta.SystemDelta), value.GetType());
        }
        #pragma warning disable IDE1006
        int systemId = value.systemId;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(systemId, dest);
        #pragma warning disable IDE1006
        int hp = value.hp;
        #pragma warning restore IDE1006
        // A negative hp such as -10 goes out as zigzag 19 in one byte.
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(hp, dest);
        // Re-emits unknown fields captured on read.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads systemId and hp with SignedVariant hints. Delta's list loop calls this with null, so
    /// each call builds a new SystemDelta.
    /// </summary>
    private static GameMessage.Delta.SystemDelta Read(GameMessage.Delta.SystemDelta value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Delta.SystemDelta systemDelta1 = new GameMessage.Delta.SystemDelta();
                    ProtoBuf.ProtoReader.NoteObject(systemDelta1, source);
                    value = systemDelta1;
                }
                GameMessage.Delta.SystemDelta systemDelta2 = value;
                // Must stay in step with Write's SignedVariant for field 1.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                systemDelta2.systemId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Delta.SystemDelta systemDelta3 = new GameMessage.Delta.SystemDelta();
                    ProtoBuf.ProtoReader.NoteObject(systemDelta3, source);
                    value = systemDelta3;
                }
                GameMessage.Delta.SystemDelta systemDelta4 = value;
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                // hp is decoded with the SignedVariant hint set just above.
                systemDelta4.hp = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            // Unknown fields go to extension data.
            if (value == null)
            {
                GameMessage.Delta.SystemDelta systemDelta5 = new GameMessage.Delta.SystemDelta();
                ProtoBuf.ProtoReader.NoteObject(systemDelta5, source);
                value = systemDelta5;
            }
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // An empty sub-message, just a zero-length prefix, still yields a SystemDelta with
        // constructor values.
        if (value == null)
        {
            GameMessage.Delta.SystemDelta systemDelta6 = new GameMessage.Delta.SystemDelta();
            ProtoBuf.ProtoReader.NoteObject(systemDelta6, source);
            value = systemDelta6;
        }
        return value;
    }

    /// <summary>
    /// Writes a SystemFlag as a zigzagged systemId (field 1) and a boolean active (field 2). Both
    /// are always present, so false is sent explicitly as 0.
    /// </summary>
    private static void Write(GameMessage.Delta.SystemFlag value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Delta.SystemFlag))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Delta.SystemFlag), value.GetType());
        }
        #pragma warning disable IDE1006
        int systemId = value.systemId;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(systemId, dest);
        #pragma warning disable IDE1006
        bool active = value.active;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
        // WriteBoolean writes a one-byte varint, 1 for true and 0 for false.
        ProtoBuf.ProtoWriter.WriteBoolean(active, dest);
        // Replays any captured unknown fields.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads systemId with a SignedVariant hint and active as a boolean varint. Other fields go to
    /// extension data, and an empty body yields a new SystemFlag.
    /// </summary>
    private static GameMessage.Delta.SystemFlag Read(GameMessage.Delta.SystemFlag value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Delta.SystemFlag systemFlag1 = new GameMessage.Delta.SystemFlag();
                    ProtoBuf.ProtoReader.NoteObject(systemFlag1, source);
                    value = systemFlag1;
                }
                GameMessage.Delta.SystemFlag systemFlag2 = value;
                // Hint matching Write's zigzag encoding of systemId.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                systemFlag2.systemId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Delta.SystemFlag systemFlag3 = new GameMessage.Delta.SystemFlag();
                    ProtoBuf.ProtoReader.NoteObject(systemFlag3, source);
                    value = systemFlag3;
                }
                #pragma warning disable IDE1006
                // ReadBoolean decodes the varint written by WriteBoolean.
                value.active = source.ReadBoolean();
                #pragma warning restore IDE1006
                continue;
            }
            if (value == null)
            {
                GameMessage.Delta.SystemFlag systemFlag4 = new GameMessage.Delta.SystemFlag();
                ProtoBuf.ProtoReader.NoteObject(systemFlag4, source);
                value = systemFlag4;
            }
            // Unknown fields are kept on the SystemFlag.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.Delta.SystemFlag systemFlag5 = new GameMessage.Delta.SystemFlag();
            ProtoBuf.ProtoReader.NoteObject(systemFlag5, source);
            value = systemFlag5;
        }
        return value;
    }

    /// <summary>
    /// Writes an EndBattle: the battle state is always written, winnerId only when non-zero, and
    /// the winner and loser RankingOutcome sub-messages only when they are non-null.
    /// </summary>
    private static void Write(GameMessage.EndBattle value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.EndBattle))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.EndBattle), value.GetType());
        }
        #pragma warning disable IDE1006
        GameMessage.EndBattle.BattleStateType endBattleState = value.endBattleState;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        // Maps the state by name to 0 to 3. INVALID_BATTLE_STATE_TYPE is still written, as 0,
        // because there is no default check on this field.
        switch (endBattleState)
        {
            case GameMessage.EndBattle.BattleStateType.INVALID_BATTLE_STATE_TYPE:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                break;
            case GameMessage.EndBattle.BattleStateType.WIN:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                break;
            case GameMessage.EndBattle.BattleStateType.DRAW:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                break;
            case GameMessage.EndBattle.BattleStateType.INTERNAL_ERROR:
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
                break;
            default:
                // Any other enum value throws after the field 1 tag is already in dest.
                ProtoBuf.ProtoWriter.ThrowEnumException(dest, endBattleState);
                break;
        }
        #pragma warning disable IDE1006
        long winnerId = value.winnerId;
        #pragma warning restore IDE1006
        // A winnerId of 0 is left out. Read then keeps the constructor's value, which an empty or
        // absent winner depends on.
        if (winnerId != 0L)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt64(winnerId, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.EndBattle.RankingOutcome winnerOutcome = value.winnerOutcome;
        #pragma warning restore IDE1006
        if (winnerOutcome != null)
        {
            // Tag 0x1A, then a length-prefixed RankingOutcome whose length EndSubItem fills in
            // once Write returns.
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(winnerOutcome, dest);
            Write(winnerOutcome, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.EndBattle.RankingOutcome loserOutcome = value.loserOutcome;
        #pragma warning restore IDE1006
        if (loserOutcome != null)
        {
            // The loser's outcome uses the same sub-item pattern under field 4, tag 0x22.
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(loserOutcome, dest);
            Write(loserOutcome, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        // Replays unknown fields read earlier.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads an EndBattle: field 1 maps to BattleStateType, field 2 is a plain varint long, and
    /// fields 3 and 4 are nested RankingOutcome sub-messages. Unknown fields become extension data,
    /// and an empty body returns a new instance.
    /// </summary>
    private static GameMessage.EndBattle Read(GameMessage.EndBattle value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.EndBattle endBattle1 = new GameMessage.EndBattle();
                    ProtoBuf.ProtoReader.NoteObject(endBattle1, source);
                    value = endBattle1;
                }
                GameMessage.EndBattle endBattle2 = value;
                // Numbers 0 to 3 map to the four states and anything else throws.
                int num = source.ReadInt32();
                GameMessage.EndBattle.BattleStateType battleStateType;
                switch (num)
                {
                    case 0:
                        battleStateType = GameMessage.EndBattle.BattleStateType.INVALID_BATTLE_STATE_TYPE;
                        break;
                    case 1:
                        battleStateType = GameMessage.EndBattle.BattleStateType.WIN;
                        break;
                    case 2:
                        battleStateType = GameMessage.EndBattle.BattleStateType.DRAW;
                        break;
                    case 3:
                        battleStateType = GameMessage.EndBattle.BattleStateType.INTERNAL_ERROR;
                        break;
                    default:
                        source.ThrowEnumException(typeof(GameMessage.EndBattle.BattleStateType), num);
                        battleStateType = default(GameMessage.EndBattle.BattleStateType);
                        break;
                }
                #pragma warning disable IDE1006
                endBattle2.endBattleState = battleStateType;
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.EndBattle endBattle3 = new GameMessage.EndBattle();
                    ProtoBuf.ProtoReader.NoteObject(endBattle3, source);
                    value = endBattle3;
                }
                #pragma warning disable IDE1006
                // winnerId is read without a hint, since it was written as a plain Variant.
                value.winnerId = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.EndBattle endBattle4 = new GameMessage.EndBattle();
                    ProtoBuf.ProtoReader.NoteObject(endBattle4, source);
                    value = endBattle4;
                }
                GameMessage.EndBattle endBattle5 = value;
                // The existing winnerOutcome is passed into Read, so a repeated field 3 merges
                // into the same object instead of replacing it. When it is null, Read creates one.
                GameMessage.EndBattle.RankingOutcome rankingOutcome1 = value.winnerOutcome;
                // StartSubItem reads the length prefix and limits the nested Read to those bytes,
                // which is why its loop stops at the sub-message end. EndSubItem then restores the
                // outer limit.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.EndBattle.RankingOutcome rankingOutcome2 = Read(rankingOutcome1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                // Read never returns null, so the assignment always runs; the null check only
                // guards it.
                if (rankingOutcome2 != null)
                {
                    #pragma warning disable IDE1006
                    endBattle5.winnerOutcome = rankingOutcome2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.EndBattle endBattle6 = new GameMessage.EndBattle();
                    ProtoBuf.ProtoReader.NoteObject(endBattle6, source);
                    value = endBattle6;
                }
                GameMessage.EndBattle endBattle7 = value;
                // loserOutcome follows the winner's merge pattern under field 4.
                GameMessage.EndBattle.RankingOutcome rankingOutcome3 = value.loserOutcome;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.EndBattle.RankingOutcome rankingOutcome4 = Read(rankingOutcome3, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (rankingOutcome4 != null)
                {
                    endBattle7.loserOutcome = rankingOutcome4;
                    continue;
                }
                continue;
            }
            if (value == null)
            {
                GameMessage.EndBattle endBattle8 = new GameMessage.EndBattle();
                ProtoBuf.ProtoReader.NoteObject(endBattle8, source);
                value = endBattle8;
            }
            // Fields outside 1 to 4 are kept as extension data.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.EndBattle endBattle9 = new GameMessage.EndBattle();
            ProtoBuf.ProtoReader.NoteObject(endBattle9, source);
            value = endBattle9;
        }
        return value;
    }

    /// <summary>
    /// Writes a bare BattleStateType as field 1, varint, for Serialize key 10; DRAW, for example,
    /// becomes 0x08 0x02.
    /// </summary>
    private static void Write(GameMessage.EndBattle.BattleStateType value, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        switch (value)
        {
            case GameMessage.EndBattle.BattleStateType.INVALID_BATTLE_STATE_TYPE:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                return;
            case GameMessage.EndBattle.BattleStateType.WIN:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                return;
            case GameMessage.EndBattle.BattleStateType.DRAW:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                return;
            case GameMessage.EndBattle.BattleStateType.INTERNAL_ERROR:
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
                return;
        }
        // Reached only for a value outside the four named states.
        ProtoBuf.ProtoWriter.ThrowEnumException(dest, value);
    }

    /// <summary>
    /// Reads one Int32 and maps 0 to 3 onto BattleStateType members; the value argument only picks
    /// the overload.
    /// </summary>
    private static GameMessage.EndBattle.BattleStateType Read(GameMessage.EndBattle.BattleStateType value, ProtoBuf.ProtoReader source)
    {
        int fieldValue = source.ReadInt32();
        switch (fieldValue)
        {
            case 0:
                return GameMessage.EndBattle.BattleStateType.INVALID_BATTLE_STATE_TYPE;
            case 1:
                return GameMessage.EndBattle.BattleStateType.WIN;
            case 2:
                return GameMessage.EndBattle.BattleStateType.DRAW;
            case 3:
                return GameMessage.EndBattle.BattleStateType.INTERNAL_ERROR;
            default:
                // Throws for unmapped numbers, so the return of default is never reached.
                source.ThrowEnumException(typeof(GameMessage.EndBattle.BattleStateType), fieldValue);
                return default(GameMessage.EndBattle.BattleStateType);
        }
    }

    /// <summary>
    /// Writes a RankingOutcome. currentELO (plain Variant) and deltaELO (zigzag) are always
    /// written. currentLeaguePoints is left out only when -1, deltaLeaguePoints, globalRank and
    /// leagueRank only when 0, and currentLeague only when null or empty.
    /// </summary>
    private static void Write(GameMessage.EndBattle.RankingOutcome value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.EndBattle.RankingOutcome))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.EndBattle.RankingOutcome), value.GetType());
        }
        #pragma warning disable IDE1006
        int currentELO = value.currentELO;
        #pragma warning restore IDE1006
        // currentELO uses a plain Variant, so a negative rating would take ten bytes; a rating
        // such as 1500 takes two.
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(currentELO, dest);
        #pragma warning disable IDE1006
        int deltaELO = value.deltaELO;
        #pragma warning restore IDE1006
        // deltaELO can be negative, so it is zigzagged: -15 goes out as 29 and +15 as 30, each in
        // one byte.
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(deltaELO, dest);
        #pragma warning disable IDE1006
        long currentLeaguePoints = value.currentLeaguePoints;
        #pragma warning restore IDE1006
        // The default that is left out here is -1, not 0, so a currentLeaguePoints of 0 is
        // written. A reader that never sees field 3 keeps whatever the RankingOutcome constructor
        // set.
        if (currentLeaguePoints != -1L)
        {
            // Written as a zigzagged 64-bit value; 250 becomes 500, two varint bytes.
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt64(currentLeaguePoints, dest);
        }
        #pragma warning disable IDE1006
        int deltaLeaguePoints = value.deltaLeaguePoints;
        #pragma warning restore IDE1006
        // deltaLeaguePoints is zigzagged and left out when 0.
        if (deltaLeaguePoints != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(deltaLeaguePoints, dest);
        }
        #pragma warning disable IDE1006
        long globalRank = value.globalRank;
        #pragma warning restore IDE1006
        // globalRank and leagueRank are plain-Variant longs that are left out when 0.
        if (globalRank != 0L)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt64(globalRank, dest);
        }
        #pragma warning disable IDE1006
        long leagueRank = value.leagueRank;
        #pragma warning restore IDE1006
        if (leagueRank != 0L)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt64(leagueRank, dest);
        }
        #pragma warning disable IDE1006
        string currentLeague = value.currentLeague;
        #pragma warning restore IDE1006
        // currentLeague, field 7, is left out when null or empty.
        if (currentLeague != null && !(currentLeague == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(currentLeague, dest);
        }
        // Replays extension data captured on read.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads RankingOutcome fields 1 to 7 into value, creating it lazily. The hint on each field
    /// must match Write's wire type: fields 2, 3 and 4 need SignedVariant, while 1, 5 and 6 are
    /// plain varints. Unknown fields become extension data.
    /// </summary>
    private static GameMessage.EndBattle.RankingOutcome Read(GameMessage.EndBattle.RankingOutcome value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome1 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome1, source);
                    value = rankingOutcome1;
                }
                #pragma warning disable IDE1006
                // No hint, matching currentELO's plain Variant encoding.
                value.currentELO = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome2 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome2, source);
                    value = rankingOutcome2;
                }
                GameMessage.EndBattle.RankingOutcome rankingOutcome3 = value;
                // Undoes the zigzag on deltaELO, so wire 29 reads back as -15.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                rankingOutcome3.deltaELO = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome4 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome4, source);
                    value = rankingOutcome4;
                }
                GameMessage.EndBattle.RankingOutcome rankingOutcome5 = value;
                // currentLeaguePoints was zigzagged as a long, so the hint precedes ReadInt64.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                rankingOutcome5.currentLeaguePoints = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome6 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome6, source);
                    value = rankingOutcome6;
                }
                GameMessage.EndBattle.RankingOutcome rankingOutcome7 = value;
                // deltaLeaguePoints is zigzag-decoded the same way.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                rankingOutcome7.deltaLeaguePoints = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 5)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome8 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome8, source);
                    value = rankingOutcome8;
                }
                #pragma warning disable IDE1006
                // globalRank and leagueRank are read as plain varint longs.
                value.globalRank = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 6)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome9 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome9, source);
                    value = rankingOutcome9;
                }
                #pragma warning disable IDE1006
                value.leagueRank = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 7)
            {
                if (value == null)
                {
                    GameMessage.EndBattle.RankingOutcome rankingOutcome10 = new GameMessage.EndBattle.RankingOutcome();
                    ProtoBuf.ProtoReader.NoteObject(rankingOutcome10, source);
                    value = rankingOutcome10;
                }
                GameMessage.EndBattle.RankingOutcome rankingOutcome11 = value;
                // currentLeague is overwritten by the last field-7 occurrence.
                string str = source.ReadString();
                if (str != null)
                {
                    #pragma warning disable IDE1006
                    rankingOutcome11.currentLeague = str;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (value == null)
            {
                GameMessage.EndBattle.RankingOutcome rankingOutcome12 = new GameMessage.EndBattle.RankingOutcome();
                ProtoBuf.ProtoReader.NoteObject(rankingOutcome12, source);
                value = rankingOutcome12;
            }
            // Unknown fields are kept on the RankingOutcome.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.EndBattle.RankingOutcome rankingOutcome13 = new GameMessage.EndBattle.RankingOutcome();
            ProtoBuf.ProtoReader.NoteObject(rankingOutcome13, source);
            value = rankingOutcome13;
        }
        return value;
    }

    /// <summary>
    /// Writes an Error: code is always written as a plain Variant, and message only when it is
    /// non-null and non-empty.
    /// </summary>
    private static void Write(GameMessage.Error value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Error))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Error), value.GetType());
        }
        #pragma warning disable IDE1006
        int code = value.code;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        // Because the Variant is plain, a negative code takes ten bytes, while code 404 takes two
        // (0x94 0x03).
        ProtoBuf.ProtoWriter.WriteInt32(code, dest);
        #pragma warning disable IDE1006
        string str = value.message;
        #pragma warning restore IDE1006
        // An empty or null message writes nothing for field 2.
        if (str != null && !(str == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(str, dest);
        }
        // Replays unknown fields.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads code and message into an Error created on first use; other fields go to extension
    /// data, and an empty body yields a new Error.
    /// </summary>
    private static GameMessage.Error Read(GameMessage.Error value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Error error1 = new GameMessage.Error();
                    ProtoBuf.ProtoReader.NoteObject(error1, source);
                    value = error1;
                }
                #pragma warning disable IDE1006
                // Plain varint read, matching Write.
                value.code = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Error error2 = new GameMessage.Error();
                    ProtoBuf.ProtoReader.NoteObject(error2, source);
                    value = error2;
                }
                GameMessage.Error error3 = value;
                // message takes the last field-2 occurrence.
                string str = source.ReadString();
                if (str != null)
                {
                    #pragma warning disable IDE1006
                    error3.message = str;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (value == null)
            {
                GameMessage.Error error4 = new GameMessage.Error();
                ProtoBuf.ProtoReader.NoteObject(error4, source);
                value = error4;
            }
            // Unknown fields are kept.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.Error error5 = new GameMessage.Error();
            ProtoBuf.ProtoReader.NoteObject(error5, source);
            value = error5;
        }
        return value;
    }

    /// <summary>
    /// Writes a Hazard: actionType is always written as field 1, and sku is written as field 2 when
    /// non-empty.
    /// </summary>
    private static void Write(GameMessage.Hazard value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Hazard))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Hazard), value.GetType());
        }
        #pragma warning disable IDE1006
        GameMessage.Hazard.HazardActionType actionType = value.actionType;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        // USE_INVENTORY maps to 0 and is still written, so every valid Hazard starts with the
        // bytes 0x08 and then 0, 1 or 2.
        switch (actionType)
        {
            case GameMessage.Hazard.HazardActionType.USE_INVENTORY:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                break;
            case GameMessage.Hazard.HazardActionType.PURCHASE_INVENTORY:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                break;
            case GameMessage.Hazard.HazardActionType.PURCHASE_ROTATION:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                break;
            default:
                // Any actionType outside the three named members throws.
                ProtoBuf.ProtoWriter.ThrowEnumException(dest, actionType);
                break;
        }
        #pragma warning disable IDE1006
        string sku = value.sku;
        #pragma warning restore IDE1006
        // sku is left out when null or empty.
        if (sku != null && !(sku == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(sku, dest);
        }
        // Replays unknown fields.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads actionType and sku into a Hazard created on first use; unknown fields become extension
    /// data, and an empty body yields a new Hazard.
    /// </summary>
    private static GameMessage.Hazard Read(GameMessage.Hazard value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Hazard hazard1 = new GameMessage.Hazard();
                    ProtoBuf.ProtoReader.NoteObject(hazard1, source);
                    value = hazard1;
                }
                GameMessage.Hazard hazard2 = value;
                // Numbers 0 to 2 map to the three action types, and any other number throws.
                int num = source.ReadInt32();
                GameMessage.Hazard.HazardActionType hazardActionType;
                switch (num)
                {
                    case 0:
                        hazardActionType = GameMessage.Hazard.HazardActionType.USE_INVENTORY;
                        break;
                    case 1:
                        hazardActionType = GameMessage.Hazard.HazardActionType.PURCHASE_INVENTORY;
                        break;
                    case 2:
                        hazardActionType = GameMessage.Hazard.HazardActionType.PURCHASE_ROTATION;
                        break;
                    default:
                        source.ThrowEnumException(typeof(GameMessage.Hazard.HazardActionType), num);
                        hazardActionType = default(GameMessage.Hazard.HazardActionType);
                        break;
                }
                #pragma warning disable IDE1006
                hazard2.actionType = hazardActionType;
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Hazard hazard3 = new GameMessage.Hazard();
                    ProtoBuf.ProtoReader.NoteObject(hazard3, source);
                    value = hazard3;
                }
                GameMessage.Hazard hazard4 = value;
                // sku keeps the last field-2 value.
                string str = source.ReadString();
                if (str != null)
                {
                    hazard4.sku = str;
                    continue;
                }
                continue;
            }
            if (value == null)
            {
                GameMessage.Hazard hazard5 = new GameMessage.Hazard();
                ProtoBuf.ProtoReader.NoteObject(hazard5, source);
                value = hazard5;
            }
            // Unknown fields are kept on the Hazard.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.Hazard hazard6 = new GameMessage.Hazard();
            ProtoBuf.ProtoReader.NoteObject(hazard6, source);
            value = hazard6;
        }
        return value;
    }

    /// <summary>
    /// Writes a bare HazardActionType as field 1, varint, for Serialize key 14; PURCHASE_ROTATION
    /// becomes 0x08 0x02.
    /// </summary>
    private static void Write(GameMessage.Hazard.HazardActionType value, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        switch (value)
        {
            case GameMessage.Hazard.HazardActionType.USE_INVENTORY:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                return;
            case GameMessage.Hazard.HazardActionType.PURCHASE_INVENTORY:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                return;
            case GameMessage.Hazard.HazardActionType.PURCHASE_ROTATION:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                return;
        }
        // Reached only for a value outside the three named members, and it throws.
        ProtoBuf.ProtoWriter.ThrowEnumException(dest, value);
    }

    /// <summary>
    /// Reads one Int32 and maps 0 to 2 onto HazardActionType; the value argument only picks the
    /// overload.
    /// </summary>
    private static GameMessage.Hazard.HazardActionType Read(GameMessage.Hazard.HazardActionType value, ProtoBuf.ProtoReader source)
    {
        int fieldValue = source.ReadInt32();
        switch (fieldValue)
        {
            case 0:
                return GameMessage.Hazard.HazardActionType.USE_INVENTORY;
            case 1:
                return GameMessage.Hazard.HazardActionType.PURCHASE_INVENTORY;
            case 2:
                return GameMessage.Hazard.HazardActionType.PURCHASE_ROTATION;
            default:
                // Throws for other numbers, so the return of default is never reached.
                source.ThrowEnumException(typeof(GameMessage.Hazard.HazardActionType), fieldValue);
                return default(GameMessage.Hazard.HazardActionType);
        }
    }

    /// <summary>
    /// Writes the Message envelope in field-number order. userId goes out when non-zero and type
    /// always; deltaState is a repeated Delta list; auth, vs, sync, targeted, action, endBattle,
    /// error, delayed and hazard are each a length-prefixed sub-message written only when non-null;
    /// echo and messageCount are written when non-empty or non-zero. Nothing here stops several
    /// payloads from being set together, and each one present is written.
    /// </summary>
    private static void Write(GameMessage.Message value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Message))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Message), value.GetType());
        }
        #pragma warning disable IDE1006
        long userId = value.userId;
        #pragma warning restore IDE1006
        // A userId of 0 is left out; a reader missing field 1 keeps the constructor's value.
        if (userId != 0L)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt64(userId, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Message.MessageType type = value.type;
        #pragma warning restore IDE1006
        // type is always written, even INVALID_MESSAGE_TYPE as 0, so every Message begins with at
        // least the bytes 0x10 and one number from 0 to 14.
        ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
        switch (type)
        {
            case GameMessage.Message.MessageType.INVALID_MESSAGE_TYPE:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                break;
            case GameMessage.Message.MessageType.AUTH:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                break;
            case GameMessage.Message.MessageType.DELTA:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                break;
            case GameMessage.Message.MessageType.DELAYED:
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
                break;
            case GameMessage.Message.MessageType.VS:
                ProtoBuf.ProtoWriter.WriteInt32(4, dest);
                break;
            case GameMessage.Message.MessageType.TAUNT:
                ProtoBuf.ProtoWriter.WriteInt32(5, dest);
                break;
            case GameMessage.Message.MessageType.ERROR:
                ProtoBuf.ProtoWriter.WriteInt32(6, dest);
                break;
            case GameMessage.Message.MessageType.SYNC_PING:
                ProtoBuf.ProtoWriter.WriteInt32(7, dest);
                break;
            case GameMessage.Message.MessageType.TARGETED_ACTION:
                ProtoBuf.ProtoWriter.WriteInt32(8, dest);
                break;
            case GameMessage.Message.MessageType.ACTION:
                ProtoBuf.ProtoWriter.WriteInt32(9, dest);
                break;
            case GameMessage.Message.MessageType.END_BATTLE:
                ProtoBuf.ProtoWriter.WriteInt32(10, dest);
                break;
            case GameMessage.Message.MessageType.ACHIEVEMENT:
                ProtoBuf.ProtoWriter.WriteInt32(11, dest);
                break;
            case GameMessage.Message.MessageType.RANKINGS:
                ProtoBuf.ProtoWriter.WriteInt32(12, dest);
                break;
            case GameMessage.Message.MessageType.HAZARD:
                ProtoBuf.ProtoWriter.WriteInt32(13, dest);
                break;
            case GameMessage.Message.MessageType.ECHO:
                ProtoBuf.ProtoWriter.WriteInt32(14, dest);
                break;
            default:
                // Any type outside the fifteen named values throws after the field 2 tag has been
                // written.
                ProtoBuf.ProtoWriter.ThrowEnumException(dest, type);
                break;
        }
        #pragma warning disable IDE1006
        List<GameMessage.Delta> deltaState = value.deltaState;
        #pragma warning restore IDE1006
        if (deltaState != null)
        {
            // Each Delta in deltaState becomes its own field-3 sub-message, tag 0x1A; a null or
            // empty list writes nothing.
            foreach (GameMessage.Delta delta in deltaState)
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, dest);
                // Each Delta gets its own token, and EndSubItem must close it before the next
                // element is started.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(delta, dest);
                Write(delta, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token, dest);
            }
        }
        #pragma warning disable IDE1006
        GameMessage.Auth auth = value.auth;
        #pragma warning restore IDE1006
        if (auth != null)
        {
            // auth is nested as field 4 only when present, with its body written by the Auth
            // overload.
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(auth, dest);
            Write(auth, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Versus vs = value.vs;
        #pragma warning restore IDE1006
        if (vs != null)
        {
            // vs is nested as field 5 when present.
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(vs, dest);
            Write(vs, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Sync sync = value.sync;
        #pragma warning restore IDE1006
        if (sync != null)
        {
            // sync comes next as field 7; the envelope writes nothing under field 6.
            ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(sync, dest);
            Write(sync, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.TargetedAction targeted = value.targeted;
        #pragma warning restore IDE1006
        if (targeted != null)
        {
            // targeted is field 8, encoded by the TargetedAction overload.
            ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(targeted, dest);
            Write(targeted, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Action action = value.action;
        #pragma warning restore IDE1006
        if (action != null)
        {
            // action is field 9, encoded by the Action overload, whose status is left out when
            // ACCEPTED.
            ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(action, dest);
            Write(action, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.EndBattle endBattle = value.endBattle;
        #pragma warning restore IDE1006
        if (endBattle != null)
        {
            // endBattle is field 10 and carries its own nested RankingOutcome sub-items.
            ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(endBattle, dest);
            Write(endBattle, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Error error = value.error;
        #pragma warning restore IDE1006
        if (error != null)
        {
            // error is field 11.
            ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(error, dest);
            Write(error, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Delayed delayed = value.delayed;
        #pragma warning restore IDE1006
        if (delayed != null)
        {
            // delayed is field 12.
            ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(delayed, dest);
            Write(delayed, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        GameMessage.Hazard hazard = value.hazard;
        #pragma warning restore IDE1006
        if (hazard != null)
        {
            // hazard is field 13.
            ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token = ProtoBuf.ProtoWriter.StartSubItem(hazard, dest);
            Write(hazard, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token, dest);
        }
        #pragma warning disable IDE1006
        string echo = value.echo;
        #pragma warning restore IDE1006
        // echo is field 14, tag 0x72, left out when null or empty.
        if (echo != null && !(echo == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(echo, dest);
        }
        #pragma warning disable IDE1006
        int messageCount = value.messageCount;
        #pragma warning restore IDE1006
        // messageCount is field 15. Its tag, 15 shifted left three bits, is 0x78 and still fits in
        // one byte; fields numbered 16 and up would need two-byte tags.
        if (messageCount != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(messageCount, dest);
        }
        // Replays unknown fields last, after every known field.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads the Message envelope. Each known field number creates the Message if needed and fills
    /// one member: singular sub-messages merge into the existing child, deltaState gathers
    /// consecutive Delta entries, and scalars and strings overwrite. Numbers without a branch, 6
    /// among them, are kept as extension data, and an empty body still returns a new Message.
    /// </summary>
    private static GameMessage.Message Read(GameMessage.Message value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Message message1 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message1, source);
                    value = message1;
                }
                #pragma warning disable IDE1006
                // userId is a plain varint long.
                value.userId = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Message message2 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message2, source);
                    value = message2;
                }
                GameMessage.Message message3 = value;
                // Numbers 0 to 14 map to the fifteen MessageType members; any other number throws
                // through ThrowEnumException.
                int num = source.ReadInt32();
                GameMessage.Message.MessageType messageType;
                switch (num)
                {
                    case 0:
                        messageType = GameMessage.Message.MessageType.INVALID_MESSAGE_TYPE;
                        break;
                    case 1:
                        messageType = GameMessage.Message.MessageType.AUTH;
                        break;
                    case 2:
                        messageType = GameMessage.Message.MessageType.DELTA;
                        break;
                    case 3:
                        messageType = GameMessage.Message.MessageType.DELAYED;
                        break;
                    case 4:
                        messageType = GameMessage.Message.MessageType.VS;
                        break;
                    case 5:
                        messageType = GameMessage.Message.MessageType.TAUNT;
                        break;
                    case 6:
                        messageType = GameMessage.Message.MessageType.ERROR;
                        break;
                    case 7:
                        messageType = GameMessage.Message.MessageType.SYNC_PING;
                        break;
                    case 8:
                        messageType = GameMessage.Message.MessageType.TARGETED_ACTION;
                        break;
                    case 9:
                        messageType = GameMessage.Message.MessageType.ACTION;
                        break;
                    case 10:
                        messageType = GameMessage.Message.MessageType.END_BATTLE;
                        break;
                    case 11:
                        messageType = GameMessage.Message.MessageType.ACHIEVEMENT;
                        break;
                    case 12:
                        messageType = GameMessage.Message.MessageType.RANKINGS;
                        break;
                    case 13:
                        messageType = GameMessage.Message.MessageType.HAZARD;
                        break;
                    case 14:
                        messageType = GameMessage.Message.MessageType.ECHO;
                        break;
                    default:
                        // Throws, so the default assignment below only satisfies C#
                        // definite-assignment rules.
                        source.ThrowEnumException(typeof(GameMessage.Message.MessageType), num);
                        messageType = default(GameMessage.Message.MessageType);
                        break;
                }
                #pragma warning disable IDE1006
                message3.type = messageType;
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.Message message4 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message4, source);
                    value = message4;
                }
                // Delta entries for field 3 are collected into list1, which is the existing
                // deltaState when one is present.
                List<GameMessage.Delta> list1 = value.deltaState ?? new List<GameMessage.Delta>();
                // Keeps field number 3 so the loop consumes only back-to-back field-3 entries.
                int num = source.FieldNumber;
                // Each pass reads one length-limited Delta into a new object and appends it. A
                // field-3 entry that arrives after some other field is handled by a later visit to
                // this same branch.
                do
                {
                    List<GameMessage.Delta> listLocal1 = list1;
                    ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                    GameMessage.Delta delta = Read((GameMessage.Delta)null, source);
                    ProtoBuf.ProtoReader.EndSubItem(token, source);
                    listLocal1.Add(delta);
                }
                while (source.TryReadFieldHeader(num));
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.Message message5 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message5, source);
                    value = message5;
                }
                GameMessage.Message message6 = value;
                // The current auth is handed to Read so a repeated field 4 merges into it rather
                // than replacing it.
                GameMessage.Auth auth1 = value.auth;
                // The sub-item bounds the nested Read so its loop ends at the Auth's last byte and
                // not at the Message's end.
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Auth auth2 = Read(auth1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (auth2 != null)
                {
                    #pragma warning disable IDE1006
                    message6.auth = auth2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 5)
            {
                if (value == null)
                {
                    GameMessage.Message message7 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message7, source);
                    value = message7;
                }
                GameMessage.Message message8 = value;
                // vs merges the same way under field 5.
                GameMessage.Versus versus1 = value.vs;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Versus versus2 = Read(versus1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (versus2 != null)
                {
                    #pragma warning disable IDE1006
                    message8.vs = versus2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            // The sync branch follows directly after field 5; a field-6 entry falls through to the
            // extension-data path at the end of the loop.
            if (fieldNumber == 7)
            {
                if (value == null)
                {
                    GameMessage.Message message9 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message9, source);
                    value = message9;
                }
                GameMessage.Message message10 = value;
                GameMessage.Sync sync1 = value.sync;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Sync sync2 = Read(sync1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (sync2 != null)
                {
                    #pragma warning disable IDE1006
                    message10.sync = sync2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 8)
            {
                if (value == null)
                {
                    GameMessage.Message message11 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message11, source);
                    value = message11;
                }
                GameMessage.Message message12 = value;
                // targeted merges into the existing TargetedAction, if any.
                GameMessage.TargetedAction targetedAction1 = value.targeted;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.TargetedAction targetedAction2 = Read(targetedAction1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (targetedAction2 != null)
                {
                    #pragma warning disable IDE1006
                    message12.targeted = targetedAction2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 9)
            {
                if (value == null)
                {
                    GameMessage.Message message13 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message13, source);
                    value = message13;
                }
                GameMessage.Message message14 = value;
                // action merges into the existing Action, so a status left out on the wire keeps
                // the existing object's status.
                GameMessage.Action action1 = value.action;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Action action2 = Read(action1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (action2 != null)
                {
                    #pragma warning disable IDE1006
                    message14.action = action2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 10)
            {
                if (value == null)
                {
                    GameMessage.Message message15 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message15, source);
                    value = message15;
                }
                GameMessage.Message message16 = value;
                // endBattle merges into the existing EndBattle, including its nested outcomes.
                GameMessage.EndBattle endBattle1 = value.endBattle;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.EndBattle endBattle2 = Read(endBattle1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (endBattle2 != null)
                {
                    #pragma warning disable IDE1006
                    message16.endBattle = endBattle2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 11)
            {
                if (value == null)
                {
                    GameMessage.Message message17 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message17, source);
                    value = message17;
                }
                GameMessage.Message message18 = value;
                // error merges into the existing Error.
                GameMessage.Error error1 = value.error;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Error error2 = Read(error1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (error2 != null)
                {
                    #pragma warning disable IDE1006
                    message18.error = error2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 12)
            {
                if (value == null)
                {
                    GameMessage.Message message19 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message19, source);
                    value = message19;
                }
                GameMessage.Message message20 = value;
                // delayed merges into the existing Delayed.
                GameMessage.Delayed delayed1 = value.delayed;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Delayed delayed2 = Read(delayed1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (delayed2 != null)
                {
                    #pragma warning disable IDE1006
                    message20.delayed = delayed2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 13)
            {
                if (value == null)
                {
                    GameMessage.Message message21 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message21, source);
                    value = message21;
                }
                GameMessage.Message message22 = value;
                // hazard merges into the existing Hazard.
                GameMessage.Hazard hazard1 = value.hazard;
                ProtoBuf.SubItemToken token = ProtoBuf.ProtoReader.StartSubItem(source);
                GameMessage.Hazard hazard2 = Read(hazard1, source);
                ProtoBuf.ProtoReader.EndSubItem(token, source);
                if (hazard2 != null)
                {
                    #pragma warning disable IDE1006
                    message22.hazard = hazard2;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 14)
            {
                if (value == null)
                {
                    GameMessage.Message message23 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message23, source);
                    value = message23;
                }
                GameMessage.Message message24 = value;
                // echo keeps the last field-14 string.
                string str = source.ReadString();
                if (str != null)
                {
                    #pragma warning disable IDE1006
                    message24.echo = str;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 15)
            {
                if (value == null)
                {
                    GameMessage.Message message25 = new GameMessage.Message();
                    ProtoBuf.ProtoReader.NoteObject(message25, source);
                    value = message25;
                }
                #pragma warning disable IDE1006
                // messageCount is read as a plain varint to match Write.
                value.messageCount = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            // Any other number, including 6 and anything above 15, is stored as extension data for
            // later writes.
            if (value == null)
            {
                GameMessage.Message message26 = new GameMessage.Message();
                ProtoBuf.ProtoReader.NoteObject(message26, source);
                value = message26;
            }
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // An empty Message body returns a new Message instead of null.
        if (value == null)
        {
            GameMessage.Message message27 = new GameMessage.Message();
            ProtoBuf.ProtoReader.NoteObject(message27, source);
            value = message27;
        }
        return value;
    }

    /// <summary>
    /// Writes a bare MessageType as field 1, varint, for Serialize key 16; END_BATTLE, for example,
    /// becomes 0x08 0x0A.
    /// </summary>
    private static void Write(GameMessage.Message.MessageType value, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        switch (value)
        {
            case GameMessage.Message.MessageType.INVALID_MESSAGE_TYPE:
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
                return;
            case GameMessage.Message.MessageType.AUTH:
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
                return;
            case GameMessage.Message.MessageType.DELTA:
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
                return;
            case GameMessage.Message.MessageType.DELAYED:
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
                return;
            case GameMessage.Message.MessageType.VS:
                ProtoBuf.ProtoWriter.WriteInt32(4, dest);
                return;
            case GameMessage.Message.MessageType.TAUNT:
                ProtoBuf.ProtoWriter.WriteInt32(5, dest);
                return;
            case GameMessage.Message.MessageType.ERROR:
                ProtoBuf.ProtoWriter.WriteInt32(6, dest);
                return;
            case GameMessage.Message.MessageType.SYNC_PING:
                ProtoBuf.ProtoWriter.WriteInt32(7, dest);
                return;
            case GameMessage.Message.MessageType.TARGETED_ACTION:
                ProtoBuf.ProtoWriter.WriteInt32(8, dest);
                return;
            case GameMessage.Message.MessageType.ACTION:
                ProtoBuf.ProtoWriter.WriteInt32(9, dest);
                return;
            case GameMessage.Message.MessageType.END_BATTLE:
                ProtoBuf.ProtoWriter.WriteInt32(10, dest);
                return;
            case GameMessage.Message.MessageType.ACHIEVEMENT:
                ProtoBuf.ProtoWriter.WriteInt32(11, dest);
                return;
            case GameMessage.Message.MessageType.RANKINGS:
                ProtoBuf.ProtoWriter.WriteInt32(12, dest);
                return;
            case GameMessage.Message.MessageType.HAZARD:
                ProtoBuf.ProtoWriter.WriteInt32(13, dest);
                return;
            case GameMessage.Message.MessageType.ECHO:
                ProtoBuf.ProtoWriter.WriteInt32(14, dest);
                return;
        }
        // Reached only for a value outside the fifteen named types, and it throws.
        ProtoBuf.ProtoWriter.ThrowEnumException(dest, value);
    }

    /// <summary>
    /// Reads one Int32 and maps 0 to 14 onto MessageType members; the value argument only selects
    /// this overload.
    /// </summary>
    private static GameMessage.Message.MessageType Read(GameMessage.Message.MessageType value, ProtoBuf.ProtoReader source)
    {
        int fieldValue = source.ReadInt32();
        switch (fieldValue)
        {
            case 0:
                return GameMessage.Message.MessageType.INVALID_MESSAGE_TYPE;
            case 1:
                return GameMessage.Message.MessageType.AUTH;
            case 2:
                return GameMessage.Message.MessageType.DELTA;
            case 3:
                return GameMessage.Message.MessageType.DELAYED;
            case 4:
                return GameMessage.Message.MessageType.VS;
            case 5:
                return GameMessage.Message.MessageType.TAUNT;
            case 6:
                return GameMessage.Message.MessageType.ERROR;
            case 7:
                return GameMessage.Message.MessageType.SYNC_PING;
            case 8:
                return GameMessage.Message.MessageType.TARGETED_ACTION;
            case 9:
                return GameMessage.Message.MessageType.ACTION;
            case 10:
                return GameMessage.Message.MessageType.END_BATTLE;
            case 11:
                return GameMessage.Message.MessageType.ACHIEVEMENT;
            case 12:
                return GameMessage.Message.MessageType.RANKINGS;
            case 13:
                return GameMessage.Message.MessageType.HAZARD;
            case 14:
                return GameMessage.Message.MessageType.ECHO;
            default:
                // Throws for unmapped numbers, so the return of default is never reached.
                source.ThrowEnumException(typeof(GameMessage.Message.MessageType), fieldValue);
                return default(GameMessage.Message.MessageType);
        }
    }

    /// <summary>
    /// Writes a Sync: syncId is always written as a plain Variant, and ping only when non-zero.
    /// </summary>
    private static void Write(GameMessage.Sync value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Sync))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Sync), value.GetType());
        }
        #pragma warning disable IDE1006
        int syncId = value.syncId;
        #pragma warning restore IDE1006
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        // A syncId of 0 is still written, as the bytes 0x08 0x00.
        ProtoBuf.ProtoWriter.WriteInt32(syncId, dest);
        #pragma warning disable IDE1006
        long ping = value.ping;
        #pragma warning restore IDE1006
        // A ping of 0 is left out; a reader without field 2 keeps the constructor's value.
        if (ping != 0L)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt64(ping, dest);
        }
        // Replays unknown fields.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads syncId and ping as plain varints into a Sync created on first use; other fields go to
    /// extension data, and an empty body yields a new Sync.
    /// </summary>
    private static GameMessage.Sync Read(GameMessage.Sync value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Sync sync1 = new GameMessage.Sync();
                    ProtoBuf.ProtoReader.NoteObject(sync1, source);
                    value = sync1;
                }
                #pragma warning disable IDE1006
                // No hint, matching Write's plain Variant.
                value.syncId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Sync sync2 = new GameMessage.Sync();
                    ProtoBuf.ProtoReader.NoteObject(sync2, source);
                    value = sync2;
                }
                #pragma warning disable IDE1006
                value.ping = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (value == null)
            {
                GameMessage.Sync sync3 = new GameMessage.Sync();
                ProtoBuf.ProtoReader.NoteObject(sync3, source);
                value = sync3;
            }
            // Unknown fields are kept on the Sync.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.Sync sync4 = new GameMessage.Sync();
            ProtoBuf.ProtoReader.NoteObject(sync4, source);
            value = sync4;
        }
        return value;
    }

    /// <summary>
    /// Writes a TargetedAction: subjectId always, zigzagged; targetId zigzagged and left out when
    /// 0; targetUserId always, as a plain Variant long; status as field 4, left out when ACCEPTED.
    /// subjectId uses a different wire type here than in Action, which writes it as a plain
    /// Variant.
    /// </summary>
    private static void Write(GameMessage.TargetedAction value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.TargetedAction))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.TargetedAction), value.GetType());
        }
        #pragma warning disable IDE1006
        int subjectId = value.subjectId;
        #pragma warning restore IDE1006
        // Zigzag here means -1 is one byte (value 1), whereas Action's plain-Variant subjectId of
        // -1 takes ten.
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.SignedVariant, dest);
        ProtoBuf.ProtoWriter.WriteInt32(subjectId, dest);
        #pragma warning disable IDE1006
        int targetId = value.targetId;
        #pragma warning restore IDE1006
        // A targetId of 0 is left out.
        if (targetId != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.SignedVariant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(targetId, dest);
        }
        #pragma warning disable IDE1006
        long targetUserId = value.targetUserId;
        #pragma warning restore IDE1006
        // targetUserId is always written, even when 0.
        ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteInt64(targetUserId, dest);
        #pragma warning disable IDE1006
        GameMessage.ActionResponseCode status = value.status;
        #pragma warning restore IDE1006
        // ACCEPTED is left out, so readers rely on the constructor's status when field 4 is
        // absent.
        if (status != GameMessage.ActionResponseCode.ACCEPTED)
        {
            // Tag 0x20; the chain below maps each remaining response code by name to a wire number
            // from 1 to 7.
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
            if (status == GameMessage.ActionResponseCode.ACCEPTED)
            {
                ProtoBuf.ProtoWriter.WriteInt32(0, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_INSUFFICIENT_ENERGY)
            {
                ProtoBuf.ProtoWriter.WriteInt32(1, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_ALREADY_ACTIVE)
            {
                ProtoBuf.ProtoWriter.WriteInt32(2, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_ILLEGAL_TARGET)
            {
                ProtoBuf.ProtoWriter.WriteInt32(3, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_TARGET_ALREADY_SET)
            {
                ProtoBuf.ProtoWriter.WriteInt32(4, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_INVALID_BATTLE_STATE)
            {
                ProtoBuf.ProtoWriter.WriteInt32(5, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_INVALID_BEFORE_HIT)
            {
                ProtoBuf.ProtoWriter.WriteInt32(6, dest);
            }
            else if (status == GameMessage.ActionResponseCode.RESPONSE_BAD_SPECIAL_COMBO)
            {
                ProtoBuf.ProtoWriter.WriteInt32(7, dest);
            }
            else
            {
                // An unnamed status value throws after the field 4 tag has been written.
                ProtoBuf.ProtoWriter.ThrowEnumException(dest, status);
            }
        }
        // Replays unknown fields.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads TargetedAction fields 1 to 4 into value, creating it lazily. Fields 1 and 2 need
    /// SignedVariant hints, field 3 is a plain varint long, and field 4 is mapped through the
    /// ActionResponseCode numbers. Unknown fields become extension data, and the result is never
    /// null.
    /// </summary>
    private static GameMessage.TargetedAction Read(GameMessage.TargetedAction value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.TargetedAction targetedAction1 = new GameMessage.TargetedAction();
                    ProtoBuf.ProtoReader.NoteObject(targetedAction1, source);
                    value = targetedAction1;
                }
                GameMessage.TargetedAction targetedAction2 = value;
                // Hint matching Write's zigzag encoding of subjectId; wire 1 reads back as -1.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                #pragma warning disable IDE1006
                targetedAction2.subjectId = source.ReadInt32();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.TargetedAction targetedAction3 = new GameMessage.TargetedAction();
                    ProtoBuf.ProtoReader.NoteObject(targetedAction3, source);
                    value = targetedAction3;
                }
                GameMessage.TargetedAction targetedAction4 = value;
                // targetId is zigzag-decoded the same way.
                source.Hint(ProtoBuf.WireType.SignedVariant);
                targetedAction4.targetId = source.ReadInt32();
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.TargetedAction targetedAction5 = new GameMessage.TargetedAction();
                    ProtoBuf.ProtoReader.NoteObject(targetedAction5, source);
                    value = targetedAction5;
                }
                #pragma warning disable IDE1006
                // targetUserId is read without a hint.
                value.targetUserId = source.ReadInt64();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.TargetedAction targetedAction6 = new GameMessage.TargetedAction();
                    ProtoBuf.ProtoReader.NoteObject(targetedAction6, source);
                    value = targetedAction6;
                }
                GameMessage.TargetedAction targetedAction7 = value;
                // Numbers 0 to 7 map to the response codes, and any other number throws.
                int num = source.ReadInt32();
                GameMessage.ActionResponseCode actionResponseCode;
                switch (num)
                {
                    case 0:
                        actionResponseCode = GameMessage.ActionResponseCode.ACCEPTED;
                        break;
                    case 1:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_INSUFFICIENT_ENERGY;
                        break;
                    case 2:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_ALREADY_ACTIVE;
                        break;
                    case 3:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_ILLEGAL_TARGET;
                        break;
                    case 4:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_TARGET_ALREADY_SET;
                        break;
                    case 5:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_INVALID_BATTLE_STATE;
                        break;
                    case 6:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_INVALID_BEFORE_HIT;
                        break;
                    case 7:
                        actionResponseCode = GameMessage.ActionResponseCode.RESPONSE_BAD_SPECIAL_COMBO;
                        break;
                    default:
                        source.ThrowEnumException(typeof(GameMessage.ActionResponseCode), num);
                        actionResponseCode = default(GameMessage.ActionResponseCode);
                        break;
                }
                #pragma warning disable IDE1006
                targetedAction7.status = actionResponseCode;
                #pragma warning restore IDE1006
                continue;
            }
            if (value == null)
            {
                GameMessage.TargetedAction targetedAction8 = new GameMessage.TargetedAction();
                ProtoBuf.ProtoReader.NoteObject(targetedAction8, source);
                value = targetedAction8;
            }
            // Unknown fields are kept on the TargetedAction.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        // An empty body yields a TargetedAction with constructor defaults.
        if (value == null)
        {
            GameMessage.TargetedAction targetedAction9 = new GameMessage.TargetedAction();
            ProtoBuf.ProtoReader.NoteObject(targetedAction9, source);
            value = targetedAction9;
        }
        return value;
    }

    /// <summary>
    /// Writes a Versus. name and shipConfig are skipped only when null, so empty strings are still
    /// sent. bot is written only when true. ticket and fbid are skipped when null or empty.
    /// </summary>
    private static void Write(GameMessage.Versus value, ProtoBuf.ProtoWriter dest)
    {
        if (value.GetType() != typeof(GameMessage.Versus))
        {
            TypeModel.ThrowUnexpectedSubtype(typeof(GameMessage.Versus), value.GetType());
        }
        #pragma warning disable IDE1006
        string name = value.name;
        #pragma warning restore IDE1006
        // An empty name is still written, as the tag 0x0A followed by length 0.
        if (name != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(name, dest);
        }
        #pragma warning disable IDE1006
        string shipConfig = value.shipConfig;
        #pragma warning restore IDE1006
        if (shipConfig != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(shipConfig, dest);
        }
        #pragma warning disable IDE1006
        bool bot = value.bot;
        #pragma warning restore IDE1006
        // false is never written, so a reader that sees no field 3 keeps the constructor's bot
        // value. true goes out as 0x18 0x01.
        if (bot)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteBoolean(bot, dest);
        }
        #pragma warning disable IDE1006
        string ticket = value.ticket;
        #pragma warning restore IDE1006
        // ticket and fbid, fields 4 and 5, are left out when null or empty.
        if (ticket != null && !(ticket == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(ticket, dest);
        }
        #pragma warning disable IDE1006
        string fbid = value.fbid;
        #pragma warning restore IDE1006
        if (fbid != null && !(fbid == ""))
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(fbid, dest);
        }
        // Replays unknown fields.
        ProtoBuf.ProtoWriter.AppendExtensionData(value, dest);
    }

    /// <summary>
    /// Reads Versus fields 1 to 5 into a Versus created on first use. Strings overwrite, so the
    /// last occurrence wins, and bot is read as a boolean varint. Unknown fields become extension
    /// data, and an empty body yields a new Versus.
    /// </summary>
    private static GameMessage.Versus Read(GameMessage.Versus value, ProtoBuf.ProtoReader source)
    {
        int fieldNumber;
        while ((fieldNumber = source.ReadFieldHeader()) > 0)
        {
            if (fieldNumber == 1)
            {
                if (value == null)
                {
                    GameMessage.Versus versus1 = new GameMessage.Versus();
                    ProtoBuf.ProtoReader.NoteObject(versus1, source);
                    value = versus1;
                }
                GameMessage.Versus versus2 = value;
                string str1 = source.ReadString();
                if (str1 != null)
                {
                    #pragma warning disable IDE1006
                    versus2.name = str1;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 2)
            {
                if (value == null)
                {
                    GameMessage.Versus versus3 = new GameMessage.Versus();
                    ProtoBuf.ProtoReader.NoteObject(versus3, source);
                    value = versus3;
                }
                GameMessage.Versus versus4 = value;
                string str1 = source.ReadString();
                if (str1 != null)
                {
                    versus4.shipConfig = str1;
                    continue;
                }
                continue;
            }
            if (fieldNumber == 3)
            {
                if (value == null)
                {
                    GameMessage.Versus versus5 = new GameMessage.Versus();
                    ProtoBuf.ProtoReader.NoteObject(versus5, source);
                    value = versus5;
                }
                #pragma warning disable IDE1006
                // ReadBoolean decodes the 0x01 that Write emits for true.
                value.bot = source.ReadBoolean();
                #pragma warning restore IDE1006
                continue;
            }
            if (fieldNumber == 4)
            {
                if (value == null)
                {
                    GameMessage.Versus versus6 = new GameMessage.Versus();
                    ProtoBuf.ProtoReader.NoteObject(versus6, source);
                    value = versus6;
                }
                GameMessage.Versus versus7 = value;
                string str1 = source.ReadString();
                if (str1 != null)
                {
                    #pragma warning disable IDE1006
                    versus7.ticket = str1;
                    #pragma warning restore IDE1006
                    continue;
                }
                continue;
            }
            if (fieldNumber == 5)
            {
                if (value == null)
                {
                    GameMessage.Versus versus8 = new GameMessage.Versus();
                    ProtoBuf.ProtoReader.NoteObject(versus8, source);
                    value = versus8;
                }
                GameMessage.Versus versus9 = value;
                string str1 = source.ReadString();
                if (str1 != null)
                {
                    versus9.fbid = str1;
                    continue;
                }
                continue;
            }
            if (value == null)
            {
                GameMessage.Versus versus10 = new GameMessage.Versus();
                ProtoBuf.ProtoReader.NoteObject(versus10, source);
                value = versus10;
            }
            // Unknown fields are kept on the Versus.
            source.AppendExtensionData((ProtoBuf.IExtensible)value);
        }
        if (value == null)
        {
            GameMessage.Versus versus11 = new GameMessage.Versus();
            ProtoBuf.ProtoReader.NoteObject(versus11, source);
            value = versus11;
        }
        return value;
    }

    /// <summary>
    /// Maps a Type to its key by linear search of knownTypes. IndexOf compares for equality, so
    /// only the exact listed types match, and any other type, a subclass included, yields -1.
    /// </summary>
    protected override int GetKeyImpl(System.Type type)
    {
        // For example GameMessage.Message returns 15, the key Serialize and Deserialize expect for
        // it.
        return ((IList<Type>)knownTypes).IndexOf(type);
    }

    /// <summary>
    /// Dispatches on the key from GetKeyImpl to the matching Write overload. Class values are cast
    /// and enum values are unboxed from object. Keys outside 0 to 19 match no case and write
    /// nothing.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter dest)
    {
        // Case numbers must match the knownTypes indexes, so key 5 must stay Delta and key 15 must
        // stay Message.
        switch (key)
        {
            case 0:
                Write((GameMessage.Action) value, dest);
                return;
            case 1:
                // Unboxes to ActionResponseCode; the value must be a boxed member of that enum or
                // the unboxing cast throws.
                Write((GameMessage.ActionResponseCode) value, dest);
                return;
            case 2:
                Write((GameMessage.Auth) value, dest);
                return;
            case 3:
                Write((GameMessage.Delayed) value, dest);
                return;
            case 4:
                Write((GameMessage.Delayed.DelayedOrigin) value, dest);
                return;
            case 5:
                Write((GameMessage.Delta) value, dest);
                return;
            case 6:
                Write((GameMessage.Delta.CancelledDamage) value, dest);
                return;
            case 7:
                Write((GameMessage.Delta.SystemDelta) value, dest);
                return;
            case 8:
                Write((GameMessage.Delta.SystemFlag) value, dest);
                return;
            case 9:
                Write((GameMessage.EndBattle) value, dest);
                return;
            case 10:
                Write((GameMessage.EndBattle.BattleStateType) value, dest);
                return;
            case 11:
                Write((GameMessage.EndBattle.RankingOutcome) value, dest);
                return;
            case 12:
                Write((GameMessage.Error) value, dest);
                return;
            case 13:
                Write((GameMessage.Hazard) value, dest);
                return;
            case 14:
                Write((GameMessage.Hazard.HazardActionType) value, dest);
                return;
            case 15:
                Write((GameMessage.Message) value, dest);
                return;
            case 16:
                Write((GameMessage.Message.MessageType) value, dest);
                return;
            case 17:
                Write((GameMessage.Sync) value, dest);
                return;
            case 18:
                Write((GameMessage.TargetedAction) value, dest);
                return;
            case 19:
                Write((GameMessage.Versus) value, dest);
                return;
        }
    }

    /// <summary>
    /// Dispatches on the key to the matching Read overload. value is the object to merge into, or
    /// null to create one. Enum keys go through the ReadGameMessage_..._Value helpers because
    /// unboxing a null object to an enum would throw, and an unknown key returns null.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader source)
    {
        switch (key)
        {
            case 0:
                // Casting a null object to a class type gives null, which Read treats as a request
                // to create a new instance.
                return Read((GameMessage.Action) value, source);
            case 1:
                // Routed through a helper so that a null value is not unboxed directly.
                return ReadGameMessage_ActionResponseCodeValue(value, source);
            case 2:
                return Read((GameMessage.Auth) value, source);
            case 3:
                return Read((GameMessage.Delayed) value, source);
            case 4:
                return ReadGameMessage_Delayed_DelayedOriginValue(value, source);
            case 5:
                return Read((GameMessage.Delta) value, source);
            case 6:
                return Read((GameMessage.Delta.CancelledDamage) value, source);
            case 7:
                return Read((GameMessage.Delta.SystemDelta) value, source);
            case 8:
                return Read((GameMessage.Delta.SystemFlag) value, source);
            case 9:
                return Read((GameMessage.EndBattle) value, source);
            case 10:
                return ReadGameMessage_EndBattle_BattleStateTypeValue(value, source);
            case 11:
                return Read((GameMessage.EndBattle.RankingOutcome) value, source);
            case 12:
                return Read((GameMessage.Error) value, source);
            case 13:
                return Read((GameMessage.Hazard) value, source);
            case 14:
                return ReadGameMessage_Hazard_HazardActionTypeValue(value, source);
            case 15:
                return Read((GameMessage.Message) value, source);
            case 16:
                return ReadGameMessage_Message_MessageTypeValue(value, source);
            case 17:
                return Read((GameMessage.Sync) value, source);
            case 18:
                return Read((GameMessage.TargetedAction) value, source);
            case 19:
                return Read((GameMessage.Versus) value, source);
        }
        // Reached only for a key outside 0 to 19, for example -1 from GetKeyImpl.
        return null;
    }
    /// <summary>
    /// Turns a boxed or null ActionResponseCode into a typed argument: a non-null value is unboxed,
    /// and null becomes the enum's default. Both paths call the same Read, which reads one Int32
    /// from source whatever the argument, and the result is boxed back to object for Deserialize.
    /// </summary>
    internal static object ReadGameMessage_ActionResponseCodeValue(object value, ProtoBuf.ProtoReader source)
    {
        if (value != null)
        {
            return Read((GameMessage.ActionResponseCode) value, source);
        }
        return Read(default(GameMessage.ActionResponseCode), source);
    }

    /// <summary>
    /// Handles DelayedOrigin for Deserialize key 4, turning null into the default value before
    /// calling Read.
    /// </summary>
    internal static object ReadGameMessage_Delayed_DelayedOriginValue(object value, ProtoBuf.ProtoReader source)
    {
        if (value != null)
        {
            return Read((GameMessage.Delayed.DelayedOrigin) value, source);
        }
        return Read(default(GameMessage.Delayed.DelayedOrigin), source);
    }

    /// <summary>
    /// Handles BattleStateType for key 10. A null value is replaced by the default so the unboxing
    /// cast is skipped.
    /// </summary>
    internal static object ReadGameMessage_EndBattle_BattleStateTypeValue(object value, ProtoBuf.ProtoReader source)
    {
        if (value != null)
        {
            return Read((GameMessage.EndBattle.BattleStateType) value, source);
        }
        return Read(default(GameMessage.EndBattle.BattleStateType), source);
    }

    /// <summary>
    /// Handles HazardActionType for key 14, with the same null-to-default step before Read.
    /// </summary>
    internal static object ReadGameMessage_Hazard_HazardActionTypeValue(object value, ProtoBuf.ProtoReader source)
    {
        if (value != null)
        {
            return Read((GameMessage.Hazard.HazardActionType) value, source);
        }
        return Read(default(GameMessage.Hazard.HazardActionType), source);
    }

    /// <summary>
    /// Handles MessageType for key 16. A non-null value is unboxed, and null becomes the default
    /// before Read takes the next Int32 from source.
    /// </summary>
    internal static object ReadGameMessage_Message_MessageTypeValue(object value, ProtoBuf.ProtoReader source)
    {
        if (value != null)
        {
            return Read((GameMessage.Message.MessageType) value, source);
        }
        return Read(default(GameMessage.Message.MessageType), source);
    }
}
