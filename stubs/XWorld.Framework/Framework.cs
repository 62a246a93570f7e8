// Stand-in for the XWorld.Framework game server API, which is its maker's and can't be had here:
// only the members that RPS.Core and RPS.Server call, written from those callers.
using System.Collections.Generic;

namespace XWorld.Framework
{
    /// <summary>Deterministic rules: the server steps them, a client decodes their snapshots.</summary>
    public interface IGameLogic<TState, TInput, TEvent>
    {
        TState CreateInitial(RoomConfig config, IRandom random);
        StepResult<TState, TEvent> Step(TState state, TInput input, IRandom random);
        byte[] Encode(TState state);
        TState Decode(byte[] data);
    }

    public sealed class StepResult<TState, TEvent>
    {
        public StepResult(TState state, List<TEvent> events)
        {
            State = state;
            Events = events;
        }

        public TState State { get; }
        public List<TEvent> Events { get; }
    }

    public sealed class RoomConfig
    {
        public string GameId;
        public int Version;
        public int Seed;
        public int PlayerCount;
    }

    public interface IRandom
    {
        /// <summary>A number from 0 up to, not including, <paramref name="maxExclusive"/>.</summary>
        int Next(int maxExclusive);
    }

    /// <summary>A room the game server loads: it starts it, hands on messages and ticks, and ends it.</summary>
    public interface IGameServerRoom
    {
        void OnRoomStart(IReadOnlyList<PlayerInfo> players, IRoomCtx ctx);
        void OnMessage(int playerId, NetMessage message);
        void OnTick(float dt);
        void OnRoomEnd();
    }

    public sealed class PlayerInfo
    {
        public int PlayerId;
        public bool IsAI;
    }

    /// <summary>What the game server gives a room.</summary>
    public interface IRoomCtx
    {
        IRandom Random { get; }
        ILogger Logger { get; }
        void Broadcast(NetMessage message);
        void EndRoom(RoomEndResult result);
    }

    public interface ILogger
    {
        void Info(string message);
    }

    public sealed class NetMessage
    {
        public NetMessage(ushort opcode, byte[] payload)
        {
            Opcode = opcode;
            Payload = payload;
        }

        public ushort Opcode { get; }
        public byte[] Payload { get; }
    }

    public sealed class RoomEndResult
    {
        public int WinnerPlayerId;
        public byte[] ResultBlob;
    }
}
