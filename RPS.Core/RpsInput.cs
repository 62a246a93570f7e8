/*
 * Describes one input to the match step: either a Tick that advances time by Dt seconds, or a
 * Choose that submits a hand for a seat.
 */
namespace RPS.Core
{
    public enum RpsInputKind : byte { Tick, Choose }

    public struct RpsInput
    {
        public RpsInputKind Kind;
        public int Seat;
        public Choice Choice;
        public float Dt;

        public static RpsInput Tick(float dt) => new RpsInput { Kind = RpsInputKind.Tick, Dt = dt };
        public static RpsInput Choose(int seat, Choice choice) => new RpsInput { Kind = RpsInputKind.Choose, Seat = seat, Choice = choice };
    }
}
