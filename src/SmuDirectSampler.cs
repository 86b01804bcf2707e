/*
 * Base class for SMU direct-sampling channel settings. It exposes the sampler's setting, operation
 * and buffer interfaces on top of ChannelSetting<Smu>, and the interface setting accessors take
 * the inherited sync lock. Derived classes supply the Monitor reader and the abstract Sample
 * method, which is handed the voltage and current sample lists held here. The buffer side copies
 * those lists into plain double traces or interpolates them at a given time. Operable follows the
 * unit's traits, and Feed resets the monitor's data-ended flag.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {

	public abstract class SmuDirectSampler : ChannelSetting<Smu>, ISmuDirectSampler {

		private const double minimumDelay = -30e-6;
		/// <summary>
		/// Duration bounds in seconds, used by SetDuration to clamp requests into 22 µs to 24 ms.
		/// </summary>
		private const double minimumDuration = 22e-6;
		private const double maximumDuration = 24e-3;

		protected abstract DataFmtAscH13DReader Monitor { get; }

		private TimeSpan timeout;

		/// <summary>
		/// Each entry pairs a sample time (X) with a measured value (Y), in list order. The trace
		/// getters and the interpolation helpers both read these lists.
		/// </summary>
		private readonly IList<Sample<IQualifiedDouble, IQualifiedDouble>> voltage;
		private readonly IList<Sample<IQualifiedDouble, IQualifiedDouble>> current;

		private double timeOrigin;

		/// <summary>
		/// Implemented by derived classes. Each call gets one point's time with its compliance-side
		/// and force-side readings, along with the lists they may go into.
		/// </summary>
		protected abstract void Sample
			(IQualifiedDouble time, IQualifiedDouble complianceSide, IQualifiedDouble forceSide,
			IList<Sample<IQualifiedDouble, IQualifiedDouble>> voltage,
			IList<Sample<IQualifiedDouble, IQualifiedDouble>> current);

		protected SmuDirectSampler(ISetupContext context, Smu smu) : base(context, smu) {
			timeout = TimeSpan.FromMilliseconds(1500);

			voltage = new List<Sample<IQualifiedDouble, IQualifiedDouble>>();
			current = new List<Sample<IQualifiedDouble, IQualifiedDouble>>();

			timeOrigin = 0;
		}

		/// <summary>
		/// Depends only on the unit's traits, not on any setting held here.
		/// </summary>
		bool ISmuDirectSamplerOperation.Operable {
			get { return Unit.Traits.SupportingDirectSampling; }
		}

		/// <summary>
		/// The setter throws on null through ThrowForNull, then truncates the value to int by the
		/// cast; for example, 3.7 becomes 3.
		/// </summary>
		IQualifiedDouble ISmuDirectSamplerSetting.Nos {
			get { lock(sync) return new IntegralQualifiedDouble(GetNos()); }
			set { lock(sync) SetNos((int) Typesafe.ThrowForNull(value).Value); }
		}

		IQualifiedDouble ISmuDirectSamplerSetting.Duration {
			get { lock(sync) return GetDuration(); }
			set { lock(sync) SetDuration(Typesafe.ThrowForNull(value)); }
		}

		/// <summary>
		/// Unlike the interface property above, this accessor takes no lock.
		/// </summary>
		public int Nos {
			get { return GetNos(); }
			set { SetNos(value); }
		}

		IQualifiedDouble ISmuDirectSamplerSetting.Interval {
			get { lock(sync) return GetInterval(); }
			set { lock(sync) SetInterval(Typesafe.ThrowForNull(value)); }
		}

		IQualifiedDouble ISmuDirectSamplerSetting.Delay {
			get { lock(sync) return GetDelay(); }
			set { lock(sync) SetDelay(Typesafe.ThrowForNull(value)); }
		}

		int ISmuDirectSamplerOperation.ArmingEventCount {
			get { return GetArmingEventCount(); }
			set { SetArmingEventCount(value); }
		}

		double ISmuDirectSamplerOperation.TimeOrigin {
			get { return GetTimeOrigin(); }
			set { SetTimeOrigin(value); }
		}

		bool ISmuDirectSamplerOperation.Flush() {
			return false;
		}

		/// <summary>
		/// Resets the monitor's data-ended flag, then reports success.
		/// </summary>
		bool ISmuDirectSamplerOperation.Feed() {
			Monitor.ClearDataEnded();
			return true;
		}

		/// <summary>
		/// Builds a fresh array from the voltage list under the lock, so later changes to the list
		/// don't show in the returned trace. Both ends of the range are zero and the offset is 0.
		/// </summary>
		ITrace<double, double> ISmuDirectSamplerBuffer<double, double>.GetVoltageTrace() {
			lock(sync)
				return new CompactTrace<double, double>
					(0, CreateZeroRange(), CreateSampleArray(voltage));
		}

		ITrace<double, double> ISmuDirectSamplerBuffer<double, double>.GetCurrentTrace() {
			lock(sync)
				return new CompactTrace<double, double>
					(0, CreateZeroRange(), CreateSampleArray(current));
		}

		/// <summary>
		/// Linearly interpolates the stored voltage samples at the given time.
		/// </summary>
		IQualifiedDouble ISmuDirectSamplerBuffer<double, double>.QualifyVoltageAt(double time) {
			return LinearInterpolation.Interpolate(time, voltage);
		}

		IQualifiedDouble ISmuDirectSamplerBuffer<double, double>.QualifyCurrentAt(double time) {
			return LinearInterpolation.Interpolate(time, current);
		}

		protected double SamplingResolution {
			get { return Unit.Traits.DirectSamplingResolution; }
		}

		protected double TimingResolution {
			get { return Unit.Traits.DirectSamplingTimingResolution; }
		}

		protected override void ConformToUnit(Smu unit) {
			// Nop
		}

		protected override void CollectSetting(List<ICommandCache> commands) {
			if(!Unit.Traits.SupportingDirectSampling)
				return;
		}

		/// <summary>
		/// Measurement decoders are switched to the HsAdc ADC type before being returned.
		/// </summary>
		protected static ChannelDataDecoder CreateVmDataDecoder(Smu smu) {
			return smu.CreateVmDataDecoder().SetAdcType(AdcType.HsAdc);
		}

		protected static ChannelDataDecoder CreateImDataDecoder(Smu smu) {
			return smu.CreateImDataDecoder().SetAdcType(AdcType.HsAdc);
		}

		private int GetNos() {
			return 0;
		}

		private void SetNos(int value) {
		}

		private IQualifiedDouble GetDuration() {
			return InstrumentalSetting.Qualify(1, 0.1);
		}

		private void SetDuration(IQualifiedDouble value) {
			// Clamps into [minimumDuration, maximumDuration]; for example, 50e-3 becomes 24e-3 and
			// 10e-6 becomes 22e-6.
			double clipped = Math.Max(minimumDuration, Math.Min(value.Value, maximumDuration));

			// Adds one so both ends of the span are counted. If Divide yields whole resolution
			// steps, 1e-3 s at 2e-6 s gives 500 + 1 = 501.
			int sampleCount = LinearInterpolation.Divide(clipped, Unit.Traits.DirectSamplingResolution) + 1;
			double resolution = Unit.Traits.DirectSamplingResolution;

			// Integer division by the maximum count plus one; for example, 501 samples with a
			// maximum of 100 gives 501 / 101 = 4.
			int n = sampleCount / (Unit.Traits.MaxDirectSamplingCount + 1);
		}

		private IQualifiedDouble GetInterval() {
			return InstrumentalSetting.Qualify(1, SamplingResolution);
		}

		private void SetInterval(IQualifiedDouble value) {
		}

		private IQualifiedDouble GetDelay() {
			return InstrumentalSetting.Qualify(1, TimingResolution);
		}

		private void SetDelay(IQualifiedDouble value) {
		}

		private int GetArmingEventCount() {
			return 0;
		}

		private void SetArmingEventCount(int value) {
		}

		private double GetTimeOrigin() {
			return timeOrigin;
		}

		private void SetTimeOrigin(double value) {
			timeOrigin = value;
		}

		private static IQualifiedDouble CreateTime(double value, double resolution) {
			return new QualifiedDouble(value, int.MaxValue, resolution, new ValidValidityQualifier());
		}

		/// <summary>
		/// Allocates m rows of n entries each; every entry starts as null.
		/// </summary>
		private static IQualifiedDouble[][] CreateBuffer(int m, int n) {
			IQualifiedDouble[][] buffer = new IQualifiedDouble[m][];

			for(int i = 0; i < buffer.Length; ++i)
				buffer[i] = new IQualifiedDouble[n];

			return buffer;
		}

		private static Range<double, double> CreateZeroRange() {
			return new Range<double, double>(new Sample<double, double>(0, 0), new Sample<double, double>(0, 0));
		}

		/// <summary>
		/// Keeps only the plain X and Y values in list order, dropping their qualification; an
		/// empty list gives an empty array.
		/// </summary>
		private static Sample<double, double>[] CreateSampleArray(IList<Sample<IQualifiedDouble, IQualifiedDouble>> samples) {
			Sample<double, double>[] dest = new Sample<double, double>[samples.Count];

			for(int i = 0; i < dest.Length; ++i) {
				Sample<IQualifiedDouble, IQualifiedDouble> sample = samples[i];
				dest[i] = new Sample<double, double>(sample.X.Value, sample.Y.Value);
			}

			return dest;
		}

		private static IQualifiedDouble NaN() {
			return new FullScaleQualifiedDouble(Double.NaN);
		}

	}

}
