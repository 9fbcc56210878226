namespace Functional
{
    /// <summary>
    /// A value that is either a Left or a Right; callers tell them apart with "is".
    /// </summary>
    public interface IEither<L, R>
    {
    }

    public class Left<L, R> : IEither<L, R>
    {
        public Left(L value)
        {
            Value = value;
        }

        public L Value { get; }
    }

    public class Right<L, R> : IEither<L, R>
    {
        public Right(R value)
        {
            Value = value;
        }

        public R Value { get; }
    }
}
