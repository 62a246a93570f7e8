using System.Collections.Generic;
using RPS.Core;
using XWorld.Framework;
using XWorld.Framework.Protocol;

namespace RPS.Server;

/// <summary>权威服务器房间：收选择 → 逻辑推进 → 下发快照；AI 由此代选。</summary>
public sealed class RpsServerRoom : IGameServerRoom
{
    public const ushort SnapshotOpcode = 1;
    public const ushort ChoiceOpcode = 1;

    private readonly RpsLogic _logic = new();
    /// <summary>
    /// Maps each seated player's id to seat 0 or 1; OnMessage drops choices from any id not in
    /// here.
    /// </summary>
    private readonly Dictionary<int, int> _seatOf = new();
    /// <summary>
    /// Reverse of _seatOf, used at the end to turn the winning seat into a player id.
    /// </summary>
    private readonly int[] _pidOfSeat = new int[2];
    private IRoomCtx? _ctx;
    private RpsState _state;
    /// <summary>
    /// Set once the phase reaches Finished, so later ticks return early and EndRoom runs only once.
    /// </summary>
    private bool _ended;

    public void OnRoomStart(IReadOnlyList<PlayerInfo> players, IRoomCtx ctx)
    {
        _ctx = ctx;
        _state = _logic.CreateInitial(new RoomConfig { GameId = "rps", Version = 1, Seed = 1, PlayerCount = players.Count }, ctx.Random);
        // Only the first two players get seats; any others are never registered.
        for (int i = 0; i < players.Count && i < 2; i++)
        {
            _seatOf[players[i].PlayerId] = i;
            _pidOfSeat[i] = players[i].PlayerId;
            _state.IsAi[i] = players[i].IsAI;
        }
        Broadcast();
    }

    public void OnMessage(int playerId, NetMessage message)
    {
        if (message.Opcode != ChoiceOpcode || !_seatOf.TryGetValue(playerId, out int seat)) return;
        // The payload's first byte is cast straight to Choice.
        Choice c = (Choice)new PacketReader(message.Payload).ReadByte();
        _state = _logic.Step(_state, RpsInput.Choose(seat, c), _ctx!.Random).State;
    }

    public void OnTick(float dt)
    {
        if (_ended) return;

        // AI 代选
        if (_state.Phase == RpsPhase.Choosing)
        {
            // Each AI seat with no choice yet picks Rock, Paper or Scissors uniformly from
            // ctx.Random, and that pick is applied before this tick's Tick input.
            for (int s = 0; s < 2; s++)
                if (_state.IsAi[s] && _state.Choices[s] == Choice.None)
                {
                    Choice c = new[] { Choice.Rock, Choice.Paper, Choice.Scissors }[_ctx!.Random.Next(3)];
                    _state = _logic.Step(_state, RpsInput.Choose(s, c), _ctx.Random).State;
                }
        }

        _state = _logic.Step(_state, RpsInput.Tick(dt), _ctx!.Random).State;
        // A snapshot goes out on every tick, including the one that reaches Finished.
        Broadcast();

        if (_state.Phase == RpsPhase.Finished)
        {
            _ended = true;
            int p1 = _state.Scores[0], p2 = _state.Scores[1];
            // A Winner of 2 is handled as a draw, giving the draw text and WinnerPlayerId 0.
            // Otherwise Winner indexes _pidOfSeat, so Winner 1 yields the second seated player's
            // id.
            byte[] result = _state.Winner == 2
                ? System.Text.Encoding.UTF8.GetBytes($"平局 {p1} : {p2}")
                : System.Text.Encoding.UTF8.GetBytes($"最终比分 {p1} : {p2}");
            _ctx!.Logger.Info($"rps finished, winner seat={_state.Winner}, scores {p1}:{p2}");
            _ctx.EndRoom(new RoomEndResult
            {
                WinnerPlayerId = _state.Winner == 2 ? 0 : _pidOfSeat[_state.Winner],
                ResultBlob = result
            });
        }
    }

    public void OnRoomEnd() => _ctx!.Logger.Info("rps room end");

    private void Broadcast() => _ctx!.Broadcast(new NetMessage(SnapshotOpcode, _logic.Encode(_state)));
}
