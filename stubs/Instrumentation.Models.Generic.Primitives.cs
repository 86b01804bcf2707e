// Stand-in for the maker's generic instrument primitives (Agilent.B1500.Instrumentation.Models.Generic.Primitives):
// the linear series of sweep points.
namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives
{
    public static class LinearSeries
    {
        /// <summary>
        /// The <paramref name="index"/>-th of <paramref name="count"/> evenly spaced points from
        /// <paramref name="start"/> to <paramref name="stop"/> (both included); a count of 1 gives the start.
        /// </summary>
        public static double Sample(double start, double stop, int count, int index)
        {
            if (count <= 1)
            {
                return start;
            }
            return index == count - 1 ? stop : start + (stop - start) * index / (count - 1);
        }
    }
}
