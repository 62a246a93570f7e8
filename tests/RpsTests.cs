/*
 * Drives `RpsServerRoom` through a recording `RoomCtx` and `RpsLogic` directly through `Step`,
 * `Encode` and `Decode`. `RandomSeq` scripts every random pick, so AI and default choices are
 * fixed. The room tests build players with `Start`, advance in one-second ticks, and read
 * `ctx.Last`, which decodes the newest broadcast.
 */
using System.Text;
using RPS.Core;
using RPS.Server;
using XWorld.Framework;

public class RpsServerRoomTests
{
    [Fact]
    public void TwoPlayersPlayARoundThroughTheRoom()
    {
        var (room, ctx) = Start(new RandomSeq(0), 7, 9);
        room.OnMessage(7, Choose(Choice.Rock));
        room.OnMessage(9, Choose(Choice.Scissors));
        Tick(room, 5);

        // The expected counts fit one snapshot at start plus one per tick until the match
        // finishes: 1+5=6 here, and 1+60=61 in the 60-second test.
        Assert.Equal(6, ctx.Sent.Count);
        Assert.All(ctx.Sent, m => Assert.Equal(RpsServerRoom.SnapshotOpcode, m.Opcode));
        var s = ctx.Last;
        // Five seconds closes choosing. Rock beats scissors, so seat 0, player 7, scores.
        Assert.Equal(RpsPhase.Revealing, s.Phase);
        Assert.Equal(new[] { Choice.Rock, Choice.Scissors }, s.Choices);
        Assert.Equal(new[] { 1, 0 }, s.Scores);
    }

    [Fact]
    public void AiSeatsChooseForThemselves()
    {
        // Both seats are AI. The picks 0 and 1 become Rock and Paper after one tick, and four more
        // seconds reveal the round, where paper wins for seat 1.
        var (room, ctx) = Start(new RandomSeq(0, 1), -7, -9);
        Assert.Equal(new[] { true, true }, ctx.Last.IsAi);
        Tick(room, 1);
        Assert.Equal(new[] { Choice.Rock, Choice.Paper }, ctx.Last.Choices);
        Tick(room, 4);
        Assert.Equal(new[] { 0, 1 }, ctx.Last.Scores);
    }

    [Fact]
    public void SeatWithNoChoiceGetsARandomPick()
    {
        // Player 9 never chooses and is still None at four seconds. At five seconds pick 2 fills
        // in Scissors, so the rock of seat 0 wins 1:0.
        var (room, ctx) = Start(new RandomSeq(2), 7, 9);
        room.OnMessage(7, Choose(Choice.Rock));
        Tick(room, 4);
        Assert.Equal(Choice.None, ctx.Last.Choices[1]);
        Tick(room, 1);
        Assert.Equal(new[] { Choice.Rock, Choice.Scissors }, ctx.Last.Choices);
        Assert.Equal(new[] { 1, 0 }, ctx.Last.Scores);
    }

    [Theory]
    [InlineData(new[] { 0, 2 }, 7, "最终比分 6 : 0")]
    [InlineData(new[] { 0 }, 0, "平局 0 : 0")]
    public void MatchEndsAt60SecondsOnce(int[] picks, int winnerPlayerId, string text)
    {
        // The picks cycle per call, so with [0, 2] each round repeats the same pair and one seat
        // takes all six rounds. With [0] every round is a draw and the winner id is 0.
        var (room, ctx) = Start(new RandomSeq(picks), 7, 9);
        // At 59 seconds nothing has ended. The five extra ticks pass the 60-second clock, and
        // neither they nor `OnRoomEnd` may add a second end result.
        Tick(room, 59);
        Assert.Empty(ctx.Ends);
        Tick(room, 5);
        room.OnRoomEnd();

        var end = Assert.Single(ctx.Ends);
        Assert.Equal(winnerPlayerId, end.WinnerPlayerId);
        Assert.Equal(text, Encoding.UTF8.GetString(end.ResultBlob));
        Assert.Equal(61, ctx.Sent.Count);
        Assert.Equal(2, ctx.Lines.Count);
        Assert.StartsWith("rps finished, winner seat=", ctx.Lines[0]);
        Assert.Equal("rps room end", ctx.Lines[1]);
    }

    [Fact]
    public void OnlyTheFirstChoiceOfASeatedPlayerDuringChoosingCounts()
    {
        // Player 11 gets no seat because snapshots hold two choices. The second choice of 7, the
        // None and byte-4 choices, the message from 11 and the message with opcode 2 all leave
        // seat 1 empty.
        var (room, ctx) = Start(new RandomSeq(0), 7, 9, 11);
        room.OnMessage(7, Choose(Choice.Rock));
        room.OnMessage(7, Choose(Choice.Paper));
        room.OnMessage(9, Choose(Choice.None));
        room.OnMessage(9, new NetMessage(RpsServerRoom.ChoiceOpcode, new byte[] { 4 }));
        room.OnMessage(11, Choose(Choice.Paper));
        room.OnMessage(9, new NetMessage(2, new[] { (byte)Choice.Paper }));
        Tick(room, 1);
        Assert.Equal(new[] { Choice.Rock, Choice.None }, ctx.Last.Choices);

        // At five seconds seat 1 gets pick 0, Rock. The paper sent during revealing does not
        // change it.
        Tick(room, 4);
        room.OnMessage(9, Choose(Choice.Paper));
        Tick(room, 1);
        Assert.Equal(new[] { Choice.Rock, Choice.Rock }, ctx.Last.Choices);
    }

    private static (RpsServerRoom, RoomCtx) Start(IRandom random, params int[] playerIds)
    {
        var room = new RpsServerRoom();
        var ctx = new RoomCtx(random);
        // A negative id marks an AI player.
        var players = playerIds.Select(id => new PlayerInfo { PlayerId = Math.Abs(id), IsAI = id < 0 }).ToList();
        room.OnRoomStart(players, ctx);
        return (room, ctx);
    }

    /// <summary>
    /// Whole seconds become separate 1f ticks, so each second yields its own broadcast.
    /// </summary>
    private static void Tick(RpsServerRoom room, int seconds)
    {
        for (var i = 0; i < seconds; i++) room.OnTick(1f);
    }

    private static NetMessage Choose(Choice c) => new(RpsServerRoom.ChoiceOpcode, new[] { (byte)c });
}

public class RpsLogicTests
{
    private readonly RpsLogic _logic = new();

    [Fact]
    public void RulesRunDirectlyAsAGameLogic()
    {
        IGameLogic<RpsState, RpsInput, RpsEvent> logic = _logic;
        var random = new RandomSeq(2);
        // Seat 1 chooses Rock and seat 0 falls back to pick 2. Round 1 therefore goes to seat 1,
        // and later rounds with both seats on pick 2 are draws. The 60 seconds give six round
        // events plus the finish.
        var state = logic.CreateInitial(new RoomConfig { GameId = "rps", PlayerCount = 2 }, random);
        state = logic.Step(state, RpsInput.Choose(1, Choice.Rock), random).State;
        var events = new List<RpsEvent>();
        for (var t = 0; t < 60; t++)
        {
            var step = logic.Step(state, RpsInput.Tick(1f), random);
            state = step.State;
            events.AddRange(step.Events);
        }

        Assert.Equal(7, events.Count);
        Assert.Equal((RpsEventKind.RoundResolved, 1, 1), (events[0].Kind, events[0].Round, events[0].RoundWinner));
        Assert.Equal((RpsEventKind.RoundResolved, 6, -1), (events[5].Kind, events[5].Round, events[5].RoundWinner));
        Assert.Equal((RpsEventKind.GameFinished, 1), (events[6].Kind, events[6].GameWinner));
    }

    [Fact]
    public void SnapshotDecodesToTheSameState()
    {
        // Round 300 and score 200 need more than one varint byte. `Winner` is left at its default,
        // which the strict match shows decodes back as -1.
        var state = new RpsState
        {
            Round = 300, Phase = RpsPhase.Revealing, PhaseElapsed = 1.25f, TotalElapsed = 41.5f,
            Choices = { [0] = Choice.Scissors, [1] = Choice.Paper },
            Scores = { [0] = 2, [1] = 200 }, IsAi = { [0] = true, [1] = false },
        };
        var back = _logic.Decode(_logic.Encode(state));
        Assert.Equivalent(state, back, strict: true);
        Assert.Equal(-1, back.Winner);
    }

    [Theory]
    [InlineData(Choice.Rock, Choice.Scissors, 0)]
    [InlineData(Choice.Paper, Choice.Rock, 0)]
    [InlineData(Choice.Scissors, Choice.Paper, 0)]
    [InlineData(Choice.Scissors, Choice.Rock, 1)]
    [InlineData(Choice.Rock, Choice.Paper, 1)]
    [InlineData(Choice.Paper, Choice.Scissors, 1)]
    [InlineData(Choice.Paper, Choice.Paper, -1)]
    public void RoundWinnerFollowsTheWinTable(Choice first, Choice second, int winner)
    {
        var random = new RandomSeq(0);
        var state = _logic.CreateInitial(new RoomConfig(), random);
        state = _logic.Step(state, RpsInput.Choose(0, first), random).State;
        state = _logic.Step(state, RpsInput.Choose(1, second), random).State;
        // A 5-second tick closes choosing and resolves the round in one event, and only the round
        // winner gains a point.
        var step = _logic.Step(state, RpsInput.Tick(5f), random);
        Assert.Equal(winner, Assert.Single(step.Events).RoundWinner);
        Assert.Equal(new[] { winner == 0 ? 1 : 0, winner == 1 ? 1 : 0 }, step.State.Scores);
    }

    [Fact]
    public void OneTickMovesAtMostOnePhaseAndDropsTheOvershoot()
    {
        var random = new RandomSeq(0);
        // A 12-second tick moves only to Revealing. `PhaseElapsed` restarts at 0 while
        // `TotalElapsed` keeps all 12; the next tick starts round 2 with the choices cleared.
        var state = _logic.Step(_logic.CreateInitial(new RoomConfig(), random), RpsInput.Tick(12f), random).State;
        Assert.Equal((1, RpsPhase.Revealing, 0f, 12f), (state.Round, state.Phase, state.PhaseElapsed, state.TotalElapsed));
        state = _logic.Step(state, RpsInput.Tick(12f), random).State;
        Assert.Equal((2, RpsPhase.Choosing, 0f), (state.Round, state.Phase, state.PhaseElapsed));
        Assert.Equal(new[] { Choice.None, Choice.None }, state.Choices);
    }

    [Fact]
    public void TotalClockEndsTheMatchMidPhaseWithThatRoundUnscored()
    {
        var random = new RandomSeq(0);
        // 58 + 2 reaches the 60-second clock mid-choosing. Round 7 is not scored despite the rock
        // of seat 0, and the event carries `GameWinner` 2 at 0:0.
        var state = new RpsState { Round = 7, PhaseElapsed = 1f, TotalElapsed = 58f, Choices = { [0] = Choice.Rock } };
        var step = _logic.Step(state, RpsInput.Tick(2f), random);
        var finished = Assert.Single(step.Events);
        Assert.Equal((RpsEventKind.GameFinished, 2), (finished.Kind, finished.GameWinner));
        Assert.Equal(new[] { 0, 0 }, step.State.Scores);
    }

    [Fact]
    public void FinishedMatchIgnoresEveryInput()
    {
        var random = new RandomSeq(0);
        var state = new RpsState { Round = 7, Phase = RpsPhase.Finished, TotalElapsed = 60f, Winner = 0 };
        // Comparing the encoded bytes before and after shows that neither a choice nor a tick
        // changes a finished state.
        var before = _logic.Encode(state);
        foreach (var input in new[] { RpsInput.Choose(0, Choice.Rock), RpsInput.Tick(10f) })
        {
            var step = _logic.Step(state, input, random);
            Assert.Empty(step.Events);
            Assert.Equal(before, _logic.Encode(step.State));
        }
    }
}

/// <summary>Hands out the given numbers in turn, over and over.</summary>
sealed class RandomSeq(params int[] values) : IRandom
{
    private int _next;
    /// <summary>
    /// The counter grows on every call. `% values.Length` cycles through the values, and `%
    /// maxExclusive` keeps each result in range, so 4 with a maximum of 3 gives 1.
    /// </summary>
    public int Next(int maxExclusive) => values[_next++ % values.Length] % maxExclusive;
}

/// <summary>
/// Serves as its own logger, so `Info` lines land in `Lines`. `Last` throws while nothing has been
/// broadcast.
/// </summary>
sealed class RoomCtx(IRandom random) : IRoomCtx, ILogger
{
    private readonly RpsLogic _logic = new();
    public List<NetMessage> Sent { get; } = new();
    public List<RoomEndResult> Ends { get; } = new();
    public List<string> Lines { get; } = new();
    public RpsState Last => _logic.Decode(Sent[^1].Payload);
    public IRandom Random => random;
    public ILogger Logger => this;
    public void Info(string message) => Lines.Add(message);
    public void Broadcast(NetMessage message) => Sent.Add(message);
    public void EndRoom(RoomEndResult result) => Ends.Add(result);
}
