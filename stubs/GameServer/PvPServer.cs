// Stand-in for the game's real-time PvP server: GameMessage frames (4-byte big-endian length + MySerializer body); the
// player meets a bot flying a copy of his own ship, actions are accepted as sent, the end of battle is ranked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameMessage;
using ProtoBuf;

public class PvPServer
{
    private const long BOT_ID = 1;
    private const int ELO_STEP = 20;
    private readonly GameServer server;
    private readonly TcpListener listener;
    private readonly MySerializer serializer = new MySerializer();
    private readonly Dictionary<string, GameServer.Player> tickets = new Dictionary<string, GameServer.Player>();

    public PvPServer(GameServer _server, int _port)
    {
        server = _server;
        listener = new TcpListener(IPAddress.Loopback, _port);
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Session(c)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Stop();
    }

    public string IssueTicket(GameServer.Player _p)
    {
        string t = Guid.NewGuid().ToString("N");
        lock (tickets) tickets[t] = _p;
        return t;
    }

    private Message Read(Stream _s)
    {
        byte[] head = ReadExactly(_s, 4);
        if (head == null) return null;
        int len = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
        byte[] body = ReadExactly(_s, len);
        if (body == null) return null;
        Message m = new Message();
        serializer.Deserialize(new MemoryStream(body), m, typeof(Message));
        return m;
    }

    private static byte[] ReadExactly(Stream _s, int _n)
    {
        byte[] b = new byte[_n];
        int got = 0;
        while (got < _n)
        {
            int r = _s.Read(b, got, _n - got);
            if (r <= 0) return null;
            got += r;
        }
        return b;
    }

    private void Write(Stream _s, Message _m)
    {
        MemoryStream ms = new MemoryStream();
        serializer.SerializeWithLengthPrefix(ms, _m, typeof(Message), PrefixStyle.Fixed32BigEndian, 1);
        byte[] frame = ms.ToArray();
        _s.Write(frame, 0, frame.Length);
        _s.Flush();
    }

    private void Session(TcpClient _c)
    {
        GameServer.Player player = null;
        long userId = 0;
        bool ended = false;
        try
        {
            using (_c)
            {
                NetworkStream s = _c.GetStream();
                Message m;
                while ((m = Read(s)) != null)
                {
                    switch (m.type)
                    {
                        case Message.MessageType.AUTH:
                            lock (tickets)
                            {
                                if (m.auth == null || !tickets.TryGetValue(m.auth.ticket, out player)) player = null;
                                else tickets.Remove(m.auth.ticket);
                            }
                            if (player == null)
                            {
                                Write(s, new Message { type = Message.MessageType.ERROR, error = new Error { code = 1, message = "bad ticket" } });
                                return;
                            }
                            userId = m.userId;
                            Write(s, Versus(player));
                            break;
                        case Message.MessageType.SEARCH:
                            if (player != null) Write(s, Versus(player));
                            break;
                        case Message.MessageType.READY:
                            Write(s, new Message { type = Message.MessageType.START_BATTLE, userId = userId });
                            break;
                        case Message.MessageType.ACTION:
                        case Message.MessageType.TARGETED_ACTION:
                            Write(s, m);
                            break;
                        case Message.MessageType.END_BATTLE:
                            if (!ended && player != null)
                            {
                                ended = true;
                                Write(s, End(player, userId, m.endBattle));
                            }
                            break;
                    }
                }
            }
        }
        catch (IOException)
        {
        }
    }

    private Message Versus(GameServer.Player _p)
    {
        Message v = new Message { type = Message.MessageType.VERSUS, userId = BOT_ID };
        v.vs = new Versus { name = "Bot", fbid = "", bot = true, shipConfig = server.CurrentShipJson(_p) };
        return v;
    }

    // The winner is the one the client names; a retreat or a time-out goes to the bot. The player's outcome carries his league and league score.
    private Message End(GameServer.Player _p, long _userId, EndBattle _sent)
    {
        bool won = _sent != null && _sent.winnerId == _userId && _sent.endBattleState == EndBattle.BattleStateType.WINNER;
        long before, points;
        server.League(_p, out before);
        int elo = server.RecordBattle(_p, won, won ? ELO_STEP : -ELO_STEP);
        EndBattle.RankingOutcome mine = new EndBattle.RankingOutcome { deltaELO = won ? ELO_STEP : -ELO_STEP, currentELO = elo, currentLeague = server.League(_p, out points), currentLeaguePoints = points, deltaLeaguePoints = (int)(points - before) };
        EndBattle.RankingOutcome bot = new EndBattle.RankingOutcome { deltaELO = -mine.deltaELO, currentLeague = "" };
        EndBattle e = new EndBattle
        {
            endBattleState = _sent != null ? _sent.endBattleState : EndBattle.BattleStateType.RETREAT,
            winnerId = won ? _userId : BOT_ID,
            winnerOutcome = won ? mine : bot,
            loserOutcome = won ? bot : mine
        };
        return new Message { type = Message.MessageType.END_BATTLE, userId = _userId, endBattle = e };
    }
}
