// Stand-in for the maker's instrument-model assembly (Agilent.B1500.Instrumentation.Models.LormeTix.Primitives),
// interlacing part: pass indexers and the start/stop of each interlaced pass of a staircase sweep.
using System;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    /// <summary>Counts passes: Index runs 0, 1, ..., Count - 1 and wraps to 0.</summary>
    public interface IIndexer
    {
        int Count { get; }
        int Index { get; }

        /// <summary>Advances to the next pass (wrapping) and returns its index.</summary>
        int IndexNext();
    }

    /// <summary>A single pass: Count 1, Index always 0.</summary>
    public class NullIndexer : IIndexer
    {
        public int Count { get { return 1; } }
        public int Index { get { return 0; } }

        public int IndexNext()
        {
            return 0;
        }
    }

    /// <summary>Count passes, starting at index 0.</summary>
    public class AliasingIndexer : IIndexer
    {
        public AliasingIndexer(int count)
        {
            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            this.Count = count;
        }

        public int Count { get; }
        public int Index { get; private set; }

        public int IndexNext()
        {
            return this.Index = (this.Index + 1) % this.Count;
        }
    }

    /// <summary>
    /// Start and stop of an interlaced pass of a linear sweep. With Count passes over stepCount points
    /// from start to stop, the passes together cover the fine series of (stepCount - 1) * Count + 1
    /// points from start to stop: pass 0 is the sweep itself (fine points 0, Count, ...), pass k &gt; 0
    /// has stepCount - 1 points, fine points k, k + Count, ..., so its start is k fine steps above the
    /// start and its stop Count - k fine steps below the stop. Pass 0 and sweeps of fewer than two
    /// points are left as they are.
    /// </summary>
    public class LinearInterlacedSweepRangePredicate
    {
        public void Predicate(int stepCount, IIndexer interlacing, ref double start, ref double stop)
        {
            if (stepCount < 2 || interlacing.Index == 0)
            {
                return;
            }

            double step = (stop - start) / ((stepCount - 1) * interlacing.Count);
            double first = start + interlacing.Index * step;
            stop -= (interlacing.Count - interlacing.Index) * step;
            start = first;
        }
    }

    /// <summary>
    /// As <see cref="LinearInterlacedSweepRangePredicate"/> for a logarithmic sweep: the fine series
    /// is geometric, so the fine step is a ratio (start and stop have the same sign).
    /// </summary>
    public class ExponentialInterlacedSweepRangePredicate
    {
        public void Predicate(int stepCount, IIndexer interlacing, ref double start, ref double stop)
        {
            if (stepCount < 2 || interlacing.Index == 0)
            {
                return;
            }

            double step = Math.Log(stop / start) / ((stepCount - 1) * interlacing.Count);
            double first = start * Math.Exp(interlacing.Index * step);
            stop *= Math.Exp(-(interlacing.Count - interlacing.Index) * step);
            start = first;
        }
    }
}
