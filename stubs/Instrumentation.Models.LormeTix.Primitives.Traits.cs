// Compile skeleton of Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;
using Agilent.B1500.Library;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    public class SmuQualifier
    {
        public SmuQualifier(string name) { throw new System.NotImplementedException(); }
        public string Name { get; }
        public IDescriptorSet OutputModes { get; }
        public bool Fulfills(SmuQualifier qualifier) { throw new System.NotImplementedException(); }
    }

    public class VirtualSmuQualifier : SmuQualifier
    {
        public VirtualSmuQualifier() : base("") { throw new System.NotImplementedException(); }
    }

    public class SmuTraits
    {
        public SmuTraits(SmuQualifier qualifier) { throw new System.NotImplementedException(); }
        public SmuQualifier Qualifier { get; }
        public bool SupportingDirectSampling { get; }
        public double DirectSamplingResolution { get; }
        public double DirectSamplingTimingResolution { get; }
        public int MaxDirectSamplingCount { get; }
        public bool PowerComplianceApplicable { get; }
        public bool OutputVoltageComparisonApplicable { get; }
        public double MaxPower { get; }
        public double MaxPulsedPower { get; }
        public double MaxBipolarPulsedVs { get; }
        public IQualifiedDouble CreateAutoRangingVsValue(double value) { throw new System.NotImplementedException(); }
        public IQualifiedDouble CreateAutoRangingIsValue(double value) { throw new System.NotImplementedException(); }
        public IQualifiedDouble CreateAutoRangingPulsedIsValue(double value) { throw new System.NotImplementedException(); }
        public SmuVsRange GetVsRange(SmuVsRanging ranging, double value) { throw new System.NotImplementedException(); }
        public SmuIsRange GetIsRange(SmuIsRanging ranging, double value) { throw new System.NotImplementedException(); }
        public SmuIsRange GetPulsedIsRange(SmuIsRanging ranging, double value) { throw new System.NotImplementedException(); }
        public SmuVmRanging GetVmFixedRanging(double value) { throw new System.NotImplementedException(); }
        public SmuImRanging GetImFixedRanging(double value) { throw new System.NotImplementedException(); }
        public double GetMaxVsFor(double value) { throw new System.NotImplementedException(); }
        public double GetMaxIsFor(double value) { throw new System.NotImplementedException(); }
        public double GetMaxIComplianceForVPulseBase(double value) { throw new System.NotImplementedException(); }
        public double GetMaxIComplianceForVPulsePeak(double value) { throw new System.NotImplementedException(); }
        public double GetMaxIPulseBaseForIPulsePeak(double value) { throw new System.NotImplementedException(); }
        public double GetMaxIPulseBaseForVCompliance(double value) { throw new System.NotImplementedException(); }
        public double GetMaxIPulsePeakForVCompliance(double value) { throw new System.NotImplementedException(); }
        public double GetMaxVComplianceForIPulseBase(double value) { throw new System.NotImplementedException(); }
        public double GetMaxVComplianceForIPulsePeak(double value) { throw new System.NotImplementedException(); }
        public double GetMaxVPulseBaseForICompliance(double value) { throw new System.NotImplementedException(); }
        public double GetMaxVPulseBaseForVPulsePeak(double value) { throw new System.NotImplementedException(); }
        public double GetMaxVPulsePeakForICompliance(double value) { throw new System.NotImplementedException(); }
        public SmuPulseTimingTraits? GetPulseTimingForICompliance(double value) { throw new System.NotImplementedException(); }
        public SmuPulseTimingTraits? GetPulseTimingForIPulsePeak(double value) { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalVSources() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalISources() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalVCompliances() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalICompliances() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalPowerCompliances() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalOutputVoltageComparisons() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalPulsedVCompliances() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalPulsedICompliances() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalPulsedPowerCompliances() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalVPulseBases() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalIPulseBases() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalVPulsePeaks() { throw new System.NotImplementedException(); }
        public IQualifiedDouble[] GetTypicalIPulsePeaks() { throw new System.NotImplementedException(); }
    }

    public class PulsedSmuTraits : SmuTraits
    {
        public PulsedSmuTraits(SmuTraits traits) : base(traits.Qualifier) { throw new System.NotImplementedException(); }
    }

    public class SetupIntrinsic
    {
        public static IQualifiedDouble CreatePwrCmp(Smu unit, double powerCompliance) { throw new System.NotImplementedException(); }
        public static IQualifiedDouble CreateOutputVoltageComparisonOff() { throw new System.NotImplementedException(); }
    }

    public interface ISmuVsRangePredicate
    {
    }

    public interface ISmuIsRangePredicate
    {
    }

    public class SmuVSpotRangePredicate : ISmuVsRangePredicate
    {
        public SmuVSpotRangePredicate(SmuTraits traits, SmuVsRanging ranging) { throw new System.NotImplementedException(); }
    }

    public class SmuVSweepRangePredicate : ISmuVsRangePredicate
    {
        public SmuVSweepRangePredicate(SmuTraits traits, SmuVsRanging ranging, double start, double stop) { throw new System.NotImplementedException(); }
    }

    public class SmuVPulseSpotRangePredicate : ISmuVsRangePredicate
    {
        public SmuVPulseSpotRangePredicate(SmuTraits traits, SmuVsRanging ranging, double pulseBase) { throw new System.NotImplementedException(); }
    }

    public class SmuVPulseSweepRangePredicate : ISmuVsRangePredicate
    {
        public SmuVPulseSweepRangePredicate(SmuTraits traits, SmuVsRanging ranging, double pulseBase, double start, double stop) { throw new System.NotImplementedException(); }
    }

    public class SmuISpotRangePredicate : ISmuIsRangePredicate
    {
        public SmuISpotRangePredicate(SmuTraits traits, SmuIsRanging ranging) { throw new System.NotImplementedException(); }
    }

    public class SmuISweepRangePredicate : ISmuIsRangePredicate
    {
        public SmuISweepRangePredicate(SmuTraits traits, SmuIsRanging ranging, double start, double stop) { throw new System.NotImplementedException(); }
    }

    public class SmuIPulseSpotRangePredicate : ISmuIsRangePredicate
    {
        public SmuIPulseSpotRangePredicate(SmuTraits traits, SmuIsRanging ranging, double pulseBase) { throw new System.NotImplementedException(); }
    }

    public class SmuIPulseSweepRangePredicate : ISmuIsRangePredicate
    {
        public SmuIPulseSweepRangePredicate(SmuTraits traits, SmuIsRanging ranging, double pulseBase, double start, double stop) { throw new System.NotImplementedException(); }
    }
}
