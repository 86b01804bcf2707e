/*
 * Reads spot voltage and current from one SMU and stores each reading as a pair of time-stamped
 * samples. A DataFmtAscH13DReader is built over the context's Cuio with a voltage decoder followed
 * by a current decoder, and it serves as the base sampler's Monitor. ConformToUnit rebuilds the
 * reader so that its decoders match the unit now present. Sample receives the decoded time,
 * compliance-side and force-side values from the base and appends them to the voltage and current
 * lists.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Rational = Agilent.B1500.DataModels.QuotientInt32;

using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using SpaIntrinsics = Agilent.B1500.Instrumentation.Models.Spa.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using InstrumentIntrinsics = Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using InstrumentPrimitives = Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;


namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Instrumental sampling entity
    /// </summary>
    public class SmuVIDirectSampler : SmuDirectSampler
    {
        // members
        private DataFmtAscH13DReader monitor;

        /// <summary>
        /// Create an instance
        /// </summary>
        /// <param name="context">The setup context</param>
        /// <param name="smu">The SMU</param>
        public SmuVIDirectSampler(ISetupContext context, Smu smu)
            : base(context, smu)
        {
            // The reader is built once here from the context's Cuio and the decoders for this SMU,
            // and ConformToUnit may replace it later.
            this.monitor = new DataFmtAscH13DReader(Typesafe.ThrowForNull(context).Cuio, CreateDataDecoders(Typesafe.ThrowForNull(smu)));
        }

        /// <summary>
        /// SmuDirectSampler.Monitor implementation
        /// </summary>
        protected override DataFmtAscH13DReader Monitor
        {
            get
            {
                // Returns whichever reader is current, so callers should read Monitor each time
                // rather than keep an earlier instance after the unit changes.
                return this.monitor;
            }
        }

        /// <summary>
        /// Unit conforming
        /// </summary>
        /// <param name="unit">The present unit</param>
        protected override void ConformToUnit(Smu unit)
        {
            // The base conforms first. The reader is then rebuilt from cuio with decoders made for
            // the given unit, replacing the one created in the constructor.
            base.ConformToUnit(unit);

            this.monitor = new DataFmtAscH13DReader(cuio, CreateDataDecoders(unit));
        }

        /// <summary>
        /// Sample handler
        /// </summary>
        /// <param name="time">The relative time</param>
        /// <param name="complianceSide">Voltage or current</param>
        /// <param name="forceSide">Current or voltage</param>
        /// <param name="voltage">Voltage container</param>
        /// <param name="current">Current container</param>
        protected override void Sample(
            IQualifiedDouble time,
            IQualifiedDouble complianceSide,
            IQualifiedDouble forceSide,
            IList<Sample<IQualifiedDouble, IQualifiedDouble>> voltage,
            IList<Sample<IQualifiedDouble, IQualifiedDouble>> current)
        {
            // The compliance-side value goes to the voltage list and the force-side value to the
            // current list.
            voltage.Add(new Sample<IQualifiedDouble, IQualifiedDouble>(time, complianceSide));
            // Both samples carry the same time object, so the voltage and current points from one
            // reading line up by index across the two lists.
            current.Add(new Sample<IQualifiedDouble, IQualifiedDouble>(time, forceSide));
        }

        /// <summary>
        /// Create the channel data decoders
        /// </summary>
        /// <param name="smu">An SMU</param>
        /// <returns>The voltage and current data decoders</returns>
        private static ChannelDataDecoder[] CreateDataDecoders(Smu smu)
        {
            // The voltage decoder comes before the current decoder, and the reader receives them
            // in that order.
            return new ChannelDataDecoder[]
            {
                CreateVmDataDecoder(smu),
                CreateImDataDecoder(smu)
            };
        }
    }
}
