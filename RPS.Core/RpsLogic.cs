/*
 * Runs a timed two-seat rock-paper-scissors match. Step applies one input at a time, changes the
 * given RpsState in place and returns it with any events raised. Choose inputs only record hands.
 * Tick inputs advance the clocks, resolve a round when the choose window closes, and finish the
 * match at 60 seconds, after which Step changes nothing. Encode and Decode turn the state into
 * bytes and back.
 */
using System.Collections.Generic;
using XWorld.Framework;
using XWorld.Framework.Protocol;

namespace RPS.Core
{
    /// <summary>石头剪刀布：每局 5 秒出拳（超时随机补），再停 5 秒亮结果；总时长到 60 秒时按比分判胜负。</summary>
    public sealed class RpsLogic : IGameLogic<RpsState, RpsInput, RpsEvent>
    {
        /// <summary>“选择 / 揭示”两个阶段各自的时长（秒）。</summary>
        public const float ChooseSeconds = 5f;
        public const float RevealSeconds = 5f;

        /// <summary>整局时长：到达后按当时的比分判胜负，平手判平。</summary>
        public const float TotalSeconds = 60f;

        private static readonly Choice[] AllChoices = { Choice.Rock, Choice.Paper, Choice.Scissors };

        public RpsState CreateInitial(RoomConfig config, IRandom random)
        {
            return new RpsState { Round = 1, Phase = RpsPhase.Choosing };
        }

        public StepResult<RpsState, RpsEvent> Step(RpsState state, RpsInput input, IRandom random)
        {
            var events = new List<RpsEvent>();
            // A finished match ignores every input and raises no events.
            if (state.Phase == RpsPhase.Finished) return new StepResult<RpsState, RpsEvent>(state, events);

            // Seat must be 0 or 1, because it indexes the two-slot Choices array; a Choose never
            // advances either clock.
            if (input.Kind == RpsInputKind.Choose)
            {
                // 只在“选择”阶段收第一次选择；其余输入静默丢弃。
                if (state.Phase == RpsPhase.Choosing && state.Choices[input.Seat] == Choice.None
                    && input.Choice is Choice.Rock or Choice.Paper or Choice.Scissors)
                    state.Choices[input.Seat] = input.Choice;
                return new StepResult<RpsState, RpsEvent>(state, events);
            }

            state.PhaseElapsed += input.Dt;
            state.TotalElapsed += input.Dt;

            // At most one phase change happens per Tick, and PhaseElapsed resets to zero, so any
            // overshoot is dropped: a single Dt of 12 during Choosing resolves the round and
            // leaves Revealing at 0, not 7.
            if (state.Phase == RpsPhase.Choosing && state.PhaseElapsed >= ChooseSeconds)
            {
                ResolveRound(state, random, events);
                state.Phase = RpsPhase.Revealing;
                state.PhaseElapsed = 0f;
            }
            else if (state.Phase == RpsPhase.Revealing && state.PhaseElapsed >= RevealSeconds)
            {
                // Both hands are cleared so that the Choose check accepts fresh picks for the new
                // round.
                state.Round++;
                state.Phase = RpsPhase.Choosing;
                state.PhaseElapsed = 0f;
                state.Choices[0] = Choice.None;
                state.Choices[1] = Choice.None;
            }

            // This check runs after the phase change, so with ticks landing exactly on the
            // boundaries six rounds resolve (at 5, 15, …, 55 s), and the Tick that reaches 60 s
            // both ends round 6's reveal, bumping Round to 7, and finishes the match.
            if (state.Phase != RpsPhase.Finished && state.TotalElapsed >= TotalSeconds) Finish(state, events);
            return new StepResult<RpsState, RpsEvent>(state, events);
        }

        /// <summary>
        /// Fields are written in a fixed order that Decode reads back; changing the order or a
        /// field type on one side alone breaks the round trip.
        /// </summary>
        public byte[] Encode(RpsState state)
        {
            var writer = new PacketWriter(64);
            writer.WriteVarInt(state.Round);
            writer.WriteByte((byte)state.Phase);
            writer.WriteSingle(state.PhaseElapsed);
            writer.WriteSingle(state.TotalElapsed);
            writer.WriteByte((byte)state.Choices[0]);
            writer.WriteByte((byte)state.Choices[1]);
            writer.WriteVarInt(state.Scores[0]);
            writer.WriteVarInt(state.Scores[1]);
            writer.WriteBool(state.IsAi[0]);
            writer.WriteBool(state.IsAi[1]);
            writer.WriteVarInt(state.Winner);
            return writer.ToArray();
        }

        public RpsState Decode(byte[] data)
        {
            var reader = new PacketReader(data);
            // The nested indexer initialisers fill the two-element arrays that RpsState's field
            // initialisers already allocate.
            return new RpsState
            {
                Round = reader.ReadVarInt(),
                Phase = (RpsPhase)reader.ReadByte(),
                PhaseElapsed = reader.ReadSingle(),
                TotalElapsed = reader.ReadSingle(),
                Choices = { [0] = (Choice)reader.ReadByte(), [1] = (Choice)reader.ReadByte() },
                Scores = { [0] = reader.ReadVarInt(), [1] = reader.ReadVarInt() },
                IsAi = { [0] = reader.ReadBool(), [1] = reader.ReadBool() },
                Winner = reader.ReadVarInt(),
            };
        }

        private static void ResolveRound(RpsState state, IRandom random, List<RpsEvent> events)
        {
            for (var seat = 0; seat < 2; seat++)
            {
                // A seat still at None when the window closes gets a hand drawn from AllChoices,
                // so WinnerOf always compares two real hands.
                if (state.Choices[seat] == Choice.None)
                    state.Choices[seat] = AllChoices[random.Next(AllChoices.Length)]; // 超时补随机
            }
            var winner = WinnerOf(state.Choices[0], state.Choices[1]);  // 0 / 1 / -1(平)
            if (winner >= 0) state.Scores[winner]++;
            events.Add(new RpsEvent { Kind = RpsEventKind.RoundResolved, Round = state.Round, RoundWinner = winner });
        }

        /// <summary>返回 0 表示 first 胜、1 表示 second 胜、-1 表示平手。</summary>
        private static int WinnerOf(Choice first, Choice second)
        {
            if (first == second) return -1;
            // Example: first Paper against second Scissors matches none of the three winning
            // pairs, so second wins and 1 is returned.
            var firstWins = (first == Choice.Rock && second == Choice.Scissors)
                            || (first == Choice.Paper && second == Choice.Rock)
                            || (first == Choice.Scissors && second == Choice.Paper);
            return firstWins ? 0 : 1;
        }

        private static void Finish(RpsState state, List<RpsEvent> events)
        {
            state.Phase = RpsPhase.Finished;
            // A tie gives 2, which is kept apart from the undecided value -1: 3-3 yields 2, 4-2
            // yields 0 and 1-3 yields 1.
            state.Winner = state.Scores[0] == state.Scores[1] ? 2 : (state.Scores[0] > state.Scores[1] ? 0 : 1);
            events.Add(new RpsEvent { Kind = RpsEventKind.GameFinished, GameWinner = state.Winner });
        }
    }
}
