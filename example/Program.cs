// Host for one RpsServerRoom, doing the game server's part: players from the arguments
// (`7 9:ai`), then `tick <seconds>` and `<playerId> <rock|paper|scissors>` lines on standard input.
using System.Globalization;
using System.Text;
using RPS.Core;
using RPS.Server;
using XWorld.Framework;

// Builds one player per argument, starts a room with a console-backed context, then turns each
// standard input line into a tick or a choice message until input ends, and finally ends the room.
// `OnRoomStart` runs before any line is read. The context prints every broadcast by decoding it
// with its own `RpsLogic`, and prints the end result. A prefix that is not a number makes
// `int.Parse` throw, so `9:ai` gives id 9 as AI and `x:ai` stops the program.
var players = args.Select(a => new PlayerInfo
{
    PlayerId = int.Parse(a.Split(':')[0]),
    IsAI = a.EndsWith(":ai", StringComparison.OrdinalIgnoreCase),
}).ToList();
var room = new RpsServerRoom();
room.OnRoomStart(players, new ConsoleRoomCtx());

string[] choiceNames = { "rock", "paper", "scissors" };

while (Console.ReadLine() is { } line)
{
    // `RemoveEmptyEntries` lets extra spaces through, and a blank line gives no words, so the last
    // branch passes it over without printing.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // The invariant culture means `tick 0.5` parses the same under any locale. The choice byte is
    // the name's index added to the value of `Choice.Rock`, so `paper` gives `Choice.Rock` + 1.
    // Any other line is printed as skipped.
    if (words.Length == 2 && words[0] == "tick"
        && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dt))
        room.OnTick(dt);
    else if (words.Length == 2 && int.TryParse(words[0], out var playerId)
             && Array.IndexOf(choiceNames, words[1]) is var index and >= 0)
        room.OnMessage(playerId, new NetMessage(RpsServerRoom.ChoiceOpcode, new[] { (byte)(index + (byte)Choice.Rock) }));
    else if (words.Length > 0)
        Console.WriteLine($"skipped: {line}");
}
room.OnRoomEnd();

sealed class SystemRandom : IRandom
{
    private readonly Random _random = new();
    public int Next(int maxExclusive) => _random.Next(maxExclusive);
}

sealed class ConsoleLogger : ILogger
{
    public void Info(string message) => Console.WriteLine(message);
}

sealed class ConsoleRoomCtx : IRoomCtx
{
    private readonly RpsLogic _logic = new();
    public IRandom Random { get; } = new SystemRandom();
    public ILogger Logger { get; } = new ConsoleLogger();

    public void Broadcast(NetMessage message)
    {
        // Every broadcast payload is decoded as a snapshot state with this context's private
        // `RpsLogic`.
        var s = _logic.Decode(message.Payload);
        Console.WriteLine(string.Create(CultureInfo.InvariantCulture,
            $"round {s.Round} {s.Phase} phase {s.PhaseElapsed:0.##}s total {s.TotalElapsed:0.##}s choices {s.Choices[0]}/{s.Choices[1]} scores {s.Scores[0]}:{s.Scores[1]} ai {s.IsAi[0]}/{s.IsAi[1]} winner {s.Winner}"));
    }

    /// <summary>
    /// `ResultBlob` is read as UTF-8 text.
    /// </summary>
    public void EndRoom(RoomEndResult result) =>
        Console.WriteLine($"end: winner player {result.WinnerPlayerId}, {Encoding.UTF8.GetString(result.ResultBlob)}");
}
