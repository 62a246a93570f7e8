/*
 * Holds the match state that RpsLogic changes in place and serialises; each two-slot array is
 * indexed by seat 0 or 1.
 */
namespace RPS.Core
{
    public enum RpsPhase : byte { Choosing, Revealing, Finished }

    public enum Choice : byte { None, Rock, Paper, Scissors }

    /// <summary>本局状态：当前局、阶段、比分、双方当前这一局的手势；<see cref="Winner"/> 为 -1 表示还没决出。</summary>
    public sealed class RpsState
    {
        public int Round;                        // 从 1 起算
        public RpsPhase Phase = RpsPhase.Choosing;
        public float PhaseElapsed;
        public float TotalElapsed;
        public Choice[] Choices = { Choice.None, Choice.None };
        public int[] Scores = { 0, 0 };
        public bool[] IsAi = { false, false };
        /// <summary>
        /// Stays -1 until Finish sets 0, 1, or 2 for a draw.
        /// </summary>
        public int Winner = -1;
    }
}
