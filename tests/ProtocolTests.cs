/*
 * Checks that GameMessage messages come back unchanged after MySerializer writes them into a
 * length-prefixed frame and reads them out again. RoundTrip writes the frame with a four-byte
 * big-endian length prefix, checks the prefix against the bytes written, then reads the body into
 * a fresh Message. One test fills nested messages, repeated lists and a long value and compares
 * every field. The other test sends each member of every enum these messages carry and checks it
 * comes back as itself. Both tests share one static serializer.
 */
using System;
using System.IO;
using System.Linq;
using GameMessage;
using ProtoBuf;
using Xunit;

// The PvP socket protocol: GameMessage classes written and read by MySerializer, framed as RealTimeNetwork frames them.
public class ProtocolTests
{
    static readonly MySerializer serializer = new MySerializer();

    // Writes as RealTimeNetwork.Send does and reads as RealTimeNetwork.ReadSocket does.
    static Message RoundTrip(Message message)
    {
        MemoryStream stream = new MemoryStream();
        serializer.SerializeWithLengthPrefix(stream, message, typeof(Message), PrefixStyle.Fixed32BigEndian, 1);
        byte[] frame = stream.ToArray();
        // The prefix is big-endian while BitConverter reads in machine order, so reversing the
        // first four bytes gives the right length on a little-endian machine.
        byte[] size = frame.Take(4).Reverse().ToArray();
        int length = BitConverter.ToInt32(size, 0);
        // The prefix counts only the body, so a 30-byte body makes a 34-byte frame and a prefix of
        // 30.
        Assert.Equal(frame.Length - 4, length);
        Message read = new Message();
        // The stream starts just past the prefix and spans exactly the body's length, so the
        // reader sees the body alone.
        serializer.Deserialize(new MemoryStream(frame, 4, length), read, typeof(Message));
        return read;
    }

    [Fact]
    public void MessageWithNestedMessagesRoundTrips()
    {
        Message message = new Message { userId = 42, type = Message.MessageType.ACTION, messageCount = 7 };
        message.action = new GameMessage.Action { subjectId = 3, status = ActionResponseCode.NO_ENERGY };
        // A negative energy and a string field are included so both are checked through the round
        // trip.
        Delta delta = new Delta { userId = 42, energy = -5, shipHp = 120, shield = 2, flare = 1, nextSpecial = "sp_emp" };
        delta.roomsHp.Add(new Delta.SystemDelta { systemId = 1, hp = 30 });
        delta.dronesHp.Add(new Delta.SystemDelta { systemId = 9, hp = 4 });
        delta.stunned.Add(new Delta.SystemFlag { systemId = 2, active = true });
        delta.cancelled.Add(new Delta.CancelledDamage { systemId = 1, count = 2, dps = 6 });
        message.deltaState.Add(delta);
        // A second, sparser Delta checks that repeated items stay separate and keep their order.
        message.deltaState.Add(new Delta { userId = 7, shipHp = 80 });
        // This ping is beyond the 32-bit range, so a 64-bit value must survive.
        message.sync = new Sync { syncId = 11, ping = 1234567890123L };

        Message read = RoundTrip(message);

        Assert.Equal(42, read.userId);
        Assert.Equal(Message.MessageType.ACTION, read.type);
        Assert.Equal(7, read.messageCount);
        Assert.Equal(3, read.action.subjectId);
        Assert.Equal(ActionResponseCode.NO_ENERGY, read.action.status);
        Assert.Equal(2, read.deltaState.Count);
        Delta d = read.deltaState[0];
        Assert.Equal((42L, -5, 120, 2, 1, "sp_emp"), (d.userId, d.energy, d.shipHp, d.shield, d.flare, d.nextSpecial));
        Assert.Equal((1, 30), (d.roomsHp[0].systemId, d.roomsHp[0].hp));
        Assert.Equal((9, 4), (d.dronesHp[0].systemId, d.dronesHp[0].hp));
        Assert.Equal((2, true), (d.stunned[0].systemId, d.stunned[0].active));
        Assert.Equal((1, 2, 6), (d.cancelled[0].systemId, d.cancelled[0].count, d.cancelled[0].dps));
        Assert.Equal((7L, 80), (read.deltaState[1].userId, read.deltaState[1].shipHp));
        Assert.Equal((11, 1234567890123L), (read.sync.syncId, read.sync.ping));
    }

    [Fact]
    public void EveryEnumMemberRoundTripsWithItsOwnValue()
    {
        foreach (Message.MessageType v in Enum.GetValues(typeof(Message.MessageType)))
            Assert.Equal(v, RoundTrip(new Message { type = v }).type);
        foreach (ActionResponseCode v in Enum.GetValues(typeof(ActionResponseCode)))
        {
            // Action and TargetedAction share ActionResponseCode, so a single message checks each
            // member in both fields.
            Message m = RoundTrip(new Message { action = new GameMessage.Action { status = v },
                targeted = new TargetedAction { status = v } });
            Assert.Equal(v, m.action.status);
            Assert.Equal(v, m.targeted.status);
        }
        foreach (Delayed.DelayedOrigin v in Enum.GetValues(typeof(Delayed.DelayedOrigin)))
            Assert.Equal(v, RoundTrip(new Message { delayed = new Delayed { origin = v } }).delayed.origin);
        foreach (EndBattle.BattleStateType v in Enum.GetValues(typeof(EndBattle.BattleStateType)))
            Assert.Equal(v, RoundTrip(new Message { endBattle = new EndBattle { endBattleState = v } }).endBattle.endBattleState);
        foreach (Hazard.HazardActionType v in Enum.GetValues(typeof(Hazard.HazardActionType)))
            Assert.Equal(v, RoundTrip(new Message { hazard = new Hazard { actionType = v } }).hazard.actionType);
    }
}
