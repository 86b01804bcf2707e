/*
 * Reads direct-sampling data for one SMU channel through a DataFmtAscH13DReader built with two
 * decoders, current first and then voltage. The reader is rebuilt whenever the setting moves to
 * another unit. Each incoming pair is split into two samples with the same time stamp: the
 * complianceSide value goes to the current list and the forceSide value to the voltage list.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System.Collections.Generic;
    using System.Threading;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.Spa.Functions;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using ServiceInterface = Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

    public class SmuIVDirectSampler :
        SmuDirectSampler
    {
        private DataFmtAscH13DReader monitor;

        public SmuIVDirectSampler(ISetupContext context, Smu smu)
            : base(context, smu)
        {
            // The context and smu go through Typesafe.ThrowForNull before the reader is built.
            this.monitor = new DataFmtAscH13DReader(Typesafe.ThrowForNull(context).Cuio, CreateDataDecoders(Typesafe.ThrowForNull(smu)));
        }

        protected override DataFmtAscH13DReader Monitor
        {
            get
            {
                return this.monitor;
            }
        }

        protected override void ConformToUnit(Smu unit)
        {
            base.ConformToUnit(unit);

            // A new reader replaces the old one, so its decoders follow the new unit's channel; it
            // reuses the cuio held by the base class.
            this.monitor = new DataFmtAscH13DReader(this.cuio, CreateDataDecoders(unit));
        }

        protected override void Sample(IQualifiedDouble time,
                                       IQualifiedDouble complianceSide,
                                       IQualifiedDouble forceSide,
                                       IList<ServiceInterface.Sample<IQualifiedDouble, IQualifiedDouble>> voltage,
                                       IList<ServiceInterface.Sample<IQualifiedDouble, IQualifiedDouble>> current)
        {
            current.Add(new ServiceInterface.Sample<IQualifiedDouble, IQualifiedDouble>(time, complianceSide));
            voltage.Add(new ServiceInterface.Sample<IQualifiedDouble, IQualifiedDouble>(time, forceSide));
        }

        private static ChannelDataDecoder[] CreateDataDecoders(Smu smu)
        {
            // Decoder order is current then voltage.
            return new[] { CreateImDataDecoder(smu), CreateVmDataDecoder(smu) };
        }
    }
}
