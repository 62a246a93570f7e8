namespace RPS.Core
{
    public enum RpsEventKind : byte { RoundResolved, GameFinished }

    /// <summary>
    /// Both results are zero unless set, so a 0 in an unused field does not name seat 0 as a
    /// winner.
    /// </summary>
    public struct RpsEvent
    {
        public RpsEventKind Kind;
        public int Round;           // 本局结算时是第几局
        public int RoundWinner;     // 0 / 1 / -1(平) —— 只在 RoundResolved 上有意义
        public int GameWinner;      // 0 / 1 / 2(平) —— 只在 GameFinished 上有意义
    }
}
