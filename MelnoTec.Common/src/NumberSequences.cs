/// <summary>
/// Number sequences that StringResolver folds into its stream key. Plain stand-in: a
/// NestedSequence yields "count" consecutive numbers from Start; a count below one yields none.
/// </summary>
internal static class NumberSequences
{
    internal sealed class NestedSequence : ITypedEnumerable<int>
    {
        private readonly int count;

        public NestedSequence(int count)
        {
            this.count = count;
        }

        public int Start { get; set; }

        public ITypedEnumerator<int> GetEnumerator()
        {
            return new Enumerator(Start, count);
        }

        private sealed class Enumerator : ITypedEnumerator<int>
        {
            private readonly int start;
            private readonly int count;
            private int index = -1;

            public Enumerator(int start, int count)
            {
                this.start = start;
                this.count = count;
            }

            public bool MoveNext()
            {
                if (index + 1 >= count)
                    return false;
                index++;
                return true;
            }

            public int GetCurrent()
            {
                return unchecked(start + index);
            }

            public void Execute()
            {
                index = count;
            }
        }
    }
}
