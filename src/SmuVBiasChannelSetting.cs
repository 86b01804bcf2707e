/*
 * Base for SMU bias settings that source voltage. It fixes the direct-sampler factory and builds
 * data decoders so that current is always decoded. Voltage is either decoded as a monitor value
 * or, when a source generator is requested, produced from the set source value. Subclasses supply
 * the range predicate that the generator needs.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    #region Namespaces


    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

    using Agilent.B1500.Test.Methods;
    using Agilent.B1500.DataModels;
    using Agilent.B1500.Transport;

    #endregion


    public abstract class SmuVBiasChannelSetting : SmuBiasChannelSetting
    {
        protected SmuVBiasChannelSetting(ISetupContext context, Smu smu) : base(context, smu, new SmuIVDirectSamplerFactory())
        {
        }


        protected SmuVBiasChannelSetting(SmuVBiasChannelSetting x) : base(x)
        {
            
        }


        protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum)
        {
            // Without a generator, the current decoder comes first and the voltage decoder second.
            ChannelDataDecoder[] result = 
            {
                this.CreateImDataDecoder(iDatum),
                this.CreateVmDataDecoder(vDatum)
            };

            return result;
        }


        protected override ChannelDataDecoder[] CreateDecoders(DatumDescriptor vDatum, DatumDescriptor iDatum, out ChannelDataGenerator source)
        {
            // Here voltage is not decoded: it comes from the generator, and only current is read
            // back.
            source = this.CreateVsDataGenerator(vDatum);

            ChannelDataDecoder[] result =
            {
                this.CreateImDataDecoder(iDatum)
            };

            return result;
        }

        private ChannelDataGenerator CreateVsDataGenerator(DatumDescriptor vDatum)
        {
            // The generator takes the source value current at the moment it is created.
            return new SmuVBiasDataGenerator(
                vDatum, this.Traits, this.CreateRangePredicate(), this.GetSource().Value);
        }

        protected abstract ISmuVsRangePredicate CreateRangePredicate();


    }
}
