/*
 * Two factories choose a sampler for an SMU. A null unit throws, a unit without direct-sampling
 * support gets a NullSmuDirectSampler, and any other unit gets the IV or the VI sampler
 * respectively.
 */
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {

	public class SmuIVDirectSamplerFactory : ISmuDirectSamplerFactory {

		ISmuDirectSampler ISmuDirectSamplerFactory.Create(ISetupContext context, Smu unit) {
			if(!Typesafe.ThrowForNull(unit).Traits.SupportingDirectSampling)
				return new NullSmuDirectSampler();

			return new SmuIVDirectSampler(context, unit);
		}

	}

	public class SmuVIDirectSamplerFactory : ISmuDirectSamplerFactory {

		ISmuDirectSampler ISmuDirectSamplerFactory.Create(ISetupContext context, Smu unit) {
			if(!Typesafe.ThrowForNull(unit).Traits.SupportingDirectSampling)
				return new NullSmuDirectSampler();

			return new SmuVIDirectSampler(context, unit);
		}

	}

}
