/*
 * Holds the stop range of a sweep as a setup setting that contributes no instrument commands. The
 * explicit interface members take a lock on sync around each read, replacement or reset. The
 * public IsNull, StopRange and Nullify do the same work without locking, and the public StopRange
 * has no setter, so a replacement can only go through the interface. A range counts as null when
 * its minimum equals its maximum, and nullifying installs a new default Range.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Rational = Agilent.B1500.DataModels.QuotientInt32;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using InstrumentIntrinsics = Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Stop condition state
    /// </summary>
    public class StopCondition<TX, TY> : InstrumentalSetting, IStopCondition<TX, TY>
    {
        // members
        private Range<TX, TY> stopRange;

        /// <summary>
        /// Create an instance of LormeTix.StopCondition<TX, TY>
        /// </summary>
        /// <param name="context">Test setup context</param>
        public StopCondition(ISetupContext context) : base(context)
        {
            // The range starts as a default-constructed Range, the same value Nullify installs.
            this.stopRange = new Range<TX, TY>();
        }

        /// <summary>
        /// IStopCondition implementation
        /// </summary>
        bool IStopCondition<TX, TY>.IsNull
        {
            get
            {
                unchecked
                {
                    // sync comes from the base, so these reads are serialised with the locked
                    // setter and Nullify.
                    lock (sync)
                    {
                        return IsNullStopRange;
                    }
                }
            }
        }

        /// <summary>
        /// IStopCondition implementation
        /// </summary>
        public bool IsNull
        {
            get
            {
                unchecked
                {
                    // Reads without taking sync, unlike the interface version.
                    return IsNullStopRange;
                }
            }
        }

        /// <summary>
        /// IStopCondition<TX, TY> implementation
        /// </summary>
        Range<TX, TY> IStopCondition<TX, TY>.StopRange
        {
            get
            {
                unchecked
                {
                    lock (sync)
                    {
                        // Returns the stored range under the lock, so it cannot interleave with a
                        // locked replacement.
                        return stopRange;
                    }
                }
            }

            set
            {
                unchecked
                {
                    lock (sync)
                    {
                        // The whole range is replaced, never edited in place.
                        stopRange = value;
                    }
                }
            }
        }

        /// <summary>
        /// IStopCondition<TX, TY> implementation
        /// </summary>
        public Range<TX, TY> StopRange
        {
            get
            {
                unchecked
                {
                    // Read-only and unlocked; writes must go through the interface property.
                    return stopRange;
                }
            }
        }

        /// <summary>
        /// IStopCondition implementation
        /// </summary>
        void IStopCondition<TX, TY>.Nullify()
        {
            unchecked
            {
                lock (sync)
                {
                    // The reset happens under sync, matching the locked reads.
                    NullifyStopRange();
                }
            }
        }

        /// <summary>
        /// Nullify
        /// </summary>
        public void Nullify()
        {
            unchecked
            {
                // Same reset without the lock.
                NullifyStopRange();
            }
        }

        /// <summary>
        /// Command collecting handler
        /// </summary>
        /// <param name="commands">Command container</param>
        protected override void CollectSetting(List<ICommandCache> commands)
        {
            // A stop condition adds no commands to the collection.
            ;
        }

        private bool IsNullStopRange
        {
            get
            {
                unchecked
                {
                    // Null means an empty span. A range whose minimum equals its maximum counts as
                    // null, whatever those values are.
                    return stopRange.Minimum.Equals(stopRange.Maximum);
                }
            }
        }

        private void NullifyStopRange()
        {
            unchecked
            {
                // A new default instance replaces the old one rather than clearing it.
                stopRange = new Range<TX, TY>();
            }
        }
    }
}
