using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Sweep mode descriptor map
    /// </summary>
    public class SweepModeDescriptorMap
    {
        // members
        private readonly List<KeyValuePair<IDescriptor, SweepMode>> map;

        /// <summary>
        /// Create an instance
        /// </summary>
        public SweepModeDescriptorMap()
        {
            // Built once per instance. The list order also sets the order used by Describe.
            map = CreateMap();
        }

        /// <summary>
        /// Map the sweep mode to the descriptor
        /// </summary>
        /// <param name="mode">A sweep mode</param>
        /// <returns>A descriptor</returns>
        public IDescriptor Map(SweepMode mode)
        {
            // A linear scan that returns the first match. An unmapped mode throws.
            for (var i = 0; i < map.Count; i ++)
            {
                var pair = map[i];

                if (pair.Value.Equals(mode))
                {
                    return pair.Key;
                }
            }

            // Thrown for any mode not in the four entries.
            throw new ArgumentException();
        }

        /// <summary>
        /// Map the descriptor to the sweep mode
        /// </summary>
        /// <param name="mode">A descriptor</param>
        /// <returns>A sweep mode</returns>
        public SweepMode Map(IDescriptor mode)
        {
            for (var i = 0; i < map.Count; i ++)
            {
                var pair = map[i];

                // Descriptors are compared with Equals. An unknown descriptor throws.
                if (pair.Key.Equals(mode))
                {
                    return pair.Value;
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Describe the whole as a descriptor set
        /// </summary>
        /// <returns>A descriptor set</returns>
        public IDescriptorSet Describe()
        {
            // Returns the descriptors in map order.
            var descriptors = new DescriptorSet();

            for (var i = 0; i < map.Count; i ++)
            {
                descriptors.Add(map[i].Key);
            }

            return descriptors;
        }

        private static List<KeyValuePair<IDescriptor, SweepMode>> CreateMap()
        {
            // Each mode appears once, so both lookup directions are unique.
            return new List<KeyValuePair<IDescriptor, SweepMode>>
            {
                new KeyValuePair<IDescriptor, SweepMode>(new Descriptor(@"LIN-SGL"), SweepMode.LinearSingle),
                new KeyValuePair<IDescriptor, SweepMode>(new Descriptor(@"LOG-SGL"), SweepMode.LogSingle),
                new KeyValuePair<IDescriptor, SweepMode>(new Descriptor(@"LIN-DBL"), SweepMode.LinearDouble),
                new KeyValuePair<IDescriptor, SweepMode>(new Descriptor(@"LOG-DBL"), SweepMode.LogDouble)
            };
        }
    }
}
