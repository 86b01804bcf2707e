// Stand-in for the maker's Agilent.B1500.Instrumentation.Models.LormeTix.Primitives assembly, its SMU part: the
// module qualifiers and the traits (output limits, source ranges, typical values, pulse timing) of the HPSMU and
// MPSMU/HRSMU modules of an E5260A/E5270B, the setup intrinsics and the range predicates.
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    /// <summary>An SMU module model, by its name (e.g. "HPSMU", "MPSMU").</summary>
    public class SmuQualifier
    {
        public SmuQualifier(string name)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            var modes = new DescriptorSet();
            foreach (string mode in new[] { "V", "I", "CV_BEFORE_MSMT_DELAY", "CV_AFTER_MSMT_DELAY" })
            {
                modes.Add(new Descriptor(mode));
            }
            this.OutputModes = modes;
        }

        public string Name { get; }

        /// <summary>"V", "I", "CV_BEFORE_MSMT_DELAY", "CV_AFTER_MSMT_DELAY", in that order.</summary>
        public IDescriptorSet OutputModes { get; }

        /// <summary>True when the given qualifier names the same model.</summary>
        public bool Fulfills(SmuQualifier qualifier)
        {
            return qualifier != null && qualifier.Name == this.Name;
        }
    }

    /// <summary>The qualifier of "no unit": no model name, a unit with zero limits.</summary>
    public class VirtualSmuQualifier : SmuQualifier
    {
        public VirtualSmuQualifier() : base("") { }
    }

    /// <summary>
    /// The limits, source ranges and typical values of an SMU module. HPSMU: 200 V, 1 A, 20 W; MPSMU (and
    /// HRSMU): 100 V, 100 mA, 2 W. Any other qualifier (the virtual one) gives zero limits and no ranges.
    /// </summary>
    public class SmuTraits
    {
        private const double Tolerance = 1e-9;
        private static readonly double[] vSeries = { 0.0, 0.1, 0.2, 0.5, 1.0, 2.0, 5.0, 10.0, 20.0, 40.0, 100.0, 200.0 };
        private static readonly double[] iSeries = { 0.0, 1e-9, 1e-8, 1e-7, 1e-6, 1e-5, 1e-4, 1e-3, 1e-2, 0.1, 1.0 };
        private static readonly double[] powerSeries = { 0.0, 0.01, 0.1, 0.2, 0.5, 1.0, 2.0, 5.0, 10.0, 20.0, 40.0 };
        private static readonly Module[] modules =
        {
            new Module(new[] { "HPSMU" }, new[] { 2.0, 20.0, 40.0, 100.0, 200.0 }, 1.0, 20.0, 40.0,
                new[,] { { 20.0, 1.0 }, { 40.0, 0.5 }, { 100.0, 0.125 }, { 200.0, 0.05 } },
                new[,] { { 40.0, 1.0 }, { 100.0, 0.5 }, { 200.0, 0.2 } }),
            new Module(new[] { "MPSMU", "HRSMU" }, new[] { 0.5, 2.0, 5.0, 20.0, 40.0, 100.0 }, 0.1, 2.0, 4.0,
                new[,] { { 20.0, 0.1 }, { 40.0, 0.05 }, { 100.0, 0.02 } },
                new[,] { { 40.0, 0.1 }, { 100.0, 0.05 } }),
        };
        private static readonly Module virtualModule =
            new Module(new string[0], new double[0], 0.0, 0.0, 0.0, new double[0, 2], new double[0, 2]);

        private readonly Module module;
        private readonly double[,] limits;

        public SmuTraits(SmuQualifier qualifier) : this(qualifier, false) { }

        internal SmuTraits(SmuQualifier qualifier, bool pulsed)
        {
            this.Qualifier = qualifier ?? throw new ArgumentNullException(nameof(qualifier));
            this.module = Array.Find(modules, m => Array.IndexOf(m.Names, qualifier.Name) >= 0) ?? virtualModule;
            this.limits = pulsed ? this.module.PulsedLimits : this.module.Limits;
        }

        public SmuQualifier Qualifier { get; }

        /// <summary>The SMUs of this instrument do not sample directly.</summary>
        public bool SupportingDirectSampling => false;
        public double DirectSamplingResolution => 0.0;
        public double DirectSamplingTimingResolution => 0.0;
        public int MaxDirectSamplingCount => 0;

        public bool PowerComplianceApplicable => this.module.MaxPower > 0.0;
        public bool OutputVoltageComparisonApplicable => false;
        public double MaxPower => this.module.MaxPower;
        public double MaxPulsedPower => this.module.MaxPulsedPower;

        /// <summary>The largest |V| at which pulse base and peak (or sweep ends) may have opposite signs.</summary>
        public double MaxBipolarPulsedVs => Math.Min(20.0, this.module.MaxV);

        public IQualifiedDouble CreateAutoRangingVsValue(double value)
            => Quantity.Qualify(value, this.GetVsRange(SmuVsRanging.VsAuto, value).Resolution);

        public IQualifiedDouble CreateAutoRangingIsValue(double value)
            => Quantity.Qualify(value, this.GetIsRange(SmuIsRanging.IsAuto, value).Resolution);

        public IQualifiedDouble CreateAutoRangingPulsedIsValue(double value)
            => Quantity.Qualify(value, this.GetPulsedIsRange(SmuIsRanging.IsAuto, value).Resolution);

        /// <summary>
        /// Auto ranging: the smallest range whose output covers |value| (the largest one beyond it);
        /// a fixed ranging: its range. A unit without ranges gives a zero range.
        /// </summary>
        public SmuVsRange GetVsRange(SmuVsRanging ranging, double value)
        {
            SmuVsRange[] ranges = this.module.VsRanges;
            if (ranges.Length == 0)
            {
                return new SmuVsRange(SmuVsRanging.VsAuto, 0.0, 0.0);
            }
            if (ranging != null && ranging.Code != 0)
            {
                return Array.Find(ranges, r => r.Ranging.Equals(ranging))
                    ?? throw new ArgumentOutOfRangeException(nameof(ranging), ranging.Name, "No such range on this unit.");
            }
            return Array.Find(ranges, r => Math.Abs(value) <= r.AbsMaxValue * (1 + Tolerance)) ?? ranges[ranges.Length - 1];
        }

        /// <summary>As GetVsRange, for the current source ranges.</summary>
        public SmuIsRange GetIsRange(SmuIsRanging ranging, double value)
            => FindIsRange(this.module.IsRanges, ranging, value);

        /// <summary>As GetIsRange, among the ranges a pulse can use (1 uA and up).</summary>
        public SmuIsRange GetPulsedIsRange(SmuIsRanging ranging, double value)
            => FindIsRange(Array.FindAll(this.module.IsRanges, r => r.NominalValue >= 1e-6), ranging, value);

        /// <summary>The smallest fixed voltage measurement range covering |value| (the largest one beyond it).</summary>
        public SmuVmRanging GetVmFixedRanging(double value)
        {
            SmuVsRange range = this.GetVsRange(SmuVsRanging.VsAuto, value);
            return range.NominalValue > 0.0 ? new SmuVmRanging(range.Ranging.Name + " FIXED") : SmuVmRanging.VmAuto;
        }

        /// <summary>The smallest fixed current measurement range covering |value| (the largest one beyond it).</summary>
        public SmuImRanging GetImFixedRanging(double value)
        {
            SmuIsRange[] ranges = this.module.IsRanges;
            SmuIsRange range = Array.Find(ranges, r => Math.Abs(value) <= r.NominalValue * (1 + Tolerance))
                ?? (ranges.Length > 0 ? ranges[ranges.Length - 1] : null);
            return range != null ? new SmuImRanging(range.Ranging.Name + " FIXED") : SmuImRanging.ImAuto;
        }

        /// <summary>The largest |V| the unit can force while it carries the current |value|.</summary>
        public double GetMaxVsFor(double value) => MaxVFor(this.limits, value);

        /// <summary>The largest |I| the unit can force or carry at the voltage |value|.</summary>
        public double GetMaxIsFor(double value) => MaxIFor(this.limits, value);

        public double GetMaxIComplianceForVPulseBase(double value) => MaxIFor(this.module.Limits, value);
        public double GetMaxIComplianceForVPulsePeak(double value) => MaxIFor(this.module.PulsedLimits, value);
        public double GetMaxIPulseBaseForIPulsePeak(double value) => MaxIFor(this.module.Limits, 0.0);
        public double GetMaxIPulseBaseForVCompliance(double value) => MaxIFor(this.module.Limits, value);
        public double GetMaxIPulsePeakForVCompliance(double value) => MaxIFor(this.module.PulsedLimits, value);
        public double GetMaxVComplianceForIPulseBase(double value) => MaxVFor(this.module.Limits, value);
        public double GetMaxVComplianceForIPulsePeak(double value) => MaxVFor(this.module.PulsedLimits, value);
        public double GetMaxVPulseBaseForICompliance(double value) => MaxVFor(this.module.Limits, value);
        public double GetMaxVPulseBaseForVPulsePeak(double value) => MaxVFor(this.module.Limits, 0.0);
        public double GetMaxVPulsePeakForICompliance(double value) => MaxVFor(this.module.PulsedLimits, value);

        /// <summary>The pulse timing for a V pulse with the current compliance |value|; null beyond the pulsed limit.</summary>
        public SmuPulseTimingTraits? GetPulseTimingForICompliance(double value) => this.GetPulseTimingForIPulsePeak(value);

        /// <summary>The pulse timing for an I pulse peak of |value|; null beyond the pulsed limit.</summary>
        public SmuPulseTimingTraits? GetPulseTimingForIPulsePeak(double value)
        {
            if (this.module.VsRanges.Length == 0)
            {
                return SmuPulseTimingTraits.VirtualSmu;
            }
            return Math.Abs(value) <= MaxIFor(this.module.PulsedLimits, 0.0) * (1 + Tolerance)
                ? SmuPulseTimingTraits.VirtualSmu
                : (SmuPulseTimingTraits?)null;
        }

        public IQualifiedDouble[] GetTypicalVSources() => this.Typicals(vSeries, 0.0, this.MaxV(false), this.CreateAutoRangingVsValue);
        public IQualifiedDouble[] GetTypicalISources() => this.Typicals(iSeries, 0.0, this.MaxI(false), this.CreateAutoRangingIsValue);
        public IQualifiedDouble[] GetTypicalVCompliances() => this.Typicals(vSeries, 0.1, this.MaxV(false), this.CreateAutoRangingVsValue);
        public IQualifiedDouble[] GetTypicalICompliances() => this.Typicals(iSeries, 1e-9, this.MaxI(false), this.CreateAutoRangingIsValue);
        public IQualifiedDouble[] GetTypicalPowerCompliances() => this.Typicals(powerSeries, 0.0, this.MaxPower, PowerValue);
        public IQualifiedDouble[] GetTypicalOutputVoltageComparisons() => new[] { SetupIntrinsic.CreateOutputVoltageComparisonOff() };
        public IQualifiedDouble[] GetTypicalPulsedVCompliances() => this.Typicals(vSeries, 0.1, this.MaxV(true), this.CreateAutoRangingVsValue);
        public IQualifiedDouble[] GetTypicalPulsedICompliances() => this.Typicals(iSeries, 1e-6, this.MaxI(true), this.CreateAutoRangingPulsedIsValue);
        public IQualifiedDouble[] GetTypicalPulsedPowerCompliances() => this.Typicals(powerSeries, 0.0, this.MaxPulsedPower, PowerValue);
        public IQualifiedDouble[] GetTypicalVPulseBases() => this.Typicals(vSeries, 0.0, this.MaxV(false), this.CreateAutoRangingVsValue);
        public IQualifiedDouble[] GetTypicalIPulseBases() => this.Typicals(iSeries, 0.0, this.MaxI(false), this.CreateAutoRangingPulsedIsValue);
        public IQualifiedDouble[] GetTypicalVPulsePeaks() => this.Typicals(vSeries, 0.0, this.MaxV(true), this.CreateAutoRangingVsValue);
        public IQualifiedDouble[] GetTypicalIPulsePeaks() => this.Typicals(iSeries, 0.0, this.MaxI(true), this.CreateAutoRangingPulsedIsValue);

        private double MaxV(bool pulsed) => MaxVFor(pulsed ? this.module.PulsedLimits : this.module.Limits, 0.0);

        private double MaxI(bool pulsed) => MaxIFor(pulsed ? this.module.PulsedLimits : this.module.Limits, 0.0);

        private IQualifiedDouble[] Typicals(double[] series, double min, double max, Func<double, IQualifiedDouble> qualify)
        {
            return Array.ConvertAll(Array.FindAll(series, x => x >= min && x <= max), x => qualify(x));
        }

        private static IQualifiedDouble PowerValue(double value) => SetupIntrinsic.CreatePwrCmp(null, value);

        /// <summary>Limits are rows of (|V| up to, |I| up to), by rising voltage.</summary>
        private static double MaxIFor(double[,] limits, double voltage)
        {
            for (int row = 0; row < limits.GetLength(0); row++)
            {
                if (Math.Abs(voltage) <= limits[row, 0] * (1 + Tolerance))
                {
                    return limits[row, 1];
                }
            }
            return 0.0;
        }

        private static double MaxVFor(double[,] limits, double current)
        {
            for (int row = limits.GetLength(0) - 1; row >= 0; row--)
            {
                if (Math.Abs(current) <= limits[row, 1] * (1 + Tolerance))
                {
                    return limits[row, 0];
                }
            }
            return 0.0;
        }

        private static SmuIsRange FindIsRange(SmuIsRange[] ranges, SmuIsRanging ranging, double value)
        {
            if (ranges.Length == 0)
            {
                return new SmuIsRange(SmuIsRanging.IsAuto, 0.0, 0.0, 0.0);
            }
            if (ranging != null && ranging.Code != 0)
            {
                return Array.Find(ranges, r => r.Ranging.Equals(ranging))
                    ?? throw new ArgumentOutOfRangeException(nameof(ranging), ranging.Name, "No such range on this unit.");
            }
            return Array.Find(ranges, r => Math.Abs(value) <= r.AbsMaxValue * (1 + Tolerance)) ?? ranges[ranges.Length - 1];
        }

        /// <summary>One module model: its source ranges and its DC and pulsed output limits.</summary>
        private sealed class Module
        {
            private static readonly string[] vNames = { "0.5V", "2V", "5V", "20V", "40V", "100V", "200V" };
            private static readonly double[] vNominals = { 0.5, 2.0, 5.0, 20.0, 40.0, 100.0, 200.0 };
            private static readonly double[] vResolutions = { 25e-6, 100e-6, 250e-6, 1e-3, 2e-3, 5e-3, 10e-3 };
            private static readonly int[] vCodes = { 5, 20, 50, 200, 400, 1000, 2000 };
            private static readonly string[] iNames = { "1nA", "10nA", "100nA", "1uA", "10uA", "100uA", "1mA", "10mA", "100mA", "1A" };

            public Module(string[] names, double[] vRanges, double maxI, double maxPower, double maxPulsedPower,
                double[,] limits, double[,] pulsedLimits)
            {
                this.Names = names;
                this.MaxPower = maxPower;
                this.MaxPulsedPower = maxPulsedPower;
                this.Limits = limits;
                this.PulsedLimits = pulsedLimits;
                this.VsRanges = Array.ConvertAll(vRanges, v =>
                {
                    int k = Array.IndexOf(vNominals, v);
                    return new SmuVsRange(new SmuVsRanging(vNames[k], vCodes[k]), v, vResolutions[k]);
                });
                // Current ranges are decades from 1 nA up to the module's largest current (codes 11 to 20),
                // each with 15 % overrange except the top one, and a resolution of 50 ppm of the range.
                var iRanges = new List<SmuIsRange>();
                for (int k = 0; maxI > 0.0 && k < iNames.Length && 1e-9 * Math.Pow(10, k) <= maxI * (1 + Tolerance); k++)
                {
                    double nominal = 1e-9 * Math.Pow(10, k);
                    iRanges.Add(new SmuIsRange(new SmuIsRanging(iNames[k], 11 + k), nominal,
                        Math.Min(1.15 * nominal, maxI), 5e-5 * nominal));
                }
                this.IsRanges = iRanges.ToArray();
            }

            public string[] Names { get; }
            public SmuVsRange[] VsRanges { get; }
            public SmuIsRange[] IsRanges { get; }
            public double MaxPower { get; }
            public double MaxPulsedPower { get; }
            public double[,] Limits { get; }
            public double[,] PulsedLimits { get; }
            public double MaxV => MaxVFor(this.Limits, 0.0);
        }
    }

    /// <summary>The pulsed view of a module's traits: the limits of GetMaxVsFor/GetMaxIsFor are the pulsed ones.</summary>
    public class PulsedSmuTraits : SmuTraits
    {
        public PulsedSmuTraits(SmuTraits traits) : base(traits.Qualifier, true) { }
    }

    public class SetupIntrinsic
    {
        /// <summary>A power compliance (0 = off), in steps of 1 mW.</summary>
        public static IQualifiedDouble CreatePwrCmp(Smu unit, double powerCompliance)
        {
            return Quantity.Qualify(powerCompliance, 1e-3);
        }

        /// <summary>The output voltage comparison "off" (0).</summary>
        public static IQualifiedDouble CreateOutputVoltageComparisonOff()
        {
            return Quantity.Qualify(0.0, 0.0);
        }
    }

    public interface ISmuVsRangePredicate
    {
    }

    public interface ISmuIsRangePredicate
    {
    }

    // The range predicates are only made and handed on; nothing asks them anything.
    public class SmuVSpotRangePredicate : ISmuVsRangePredicate
    {
        public SmuVSpotRangePredicate(SmuTraits traits, SmuVsRanging ranging)
        {
        }
    }

    public class SmuVSweepRangePredicate : ISmuVsRangePredicate
    {
        public SmuVSweepRangePredicate(SmuTraits traits, SmuVsRanging ranging, double start, double stop)
        {
        }
    }

    public class SmuVPulseSpotRangePredicate : ISmuVsRangePredicate
    {
        public SmuVPulseSpotRangePredicate(SmuTraits traits, SmuVsRanging ranging, double pulseBase)
        {
        }
    }

    public class SmuVPulseSweepRangePredicate : ISmuVsRangePredicate
    {
        public SmuVPulseSweepRangePredicate(SmuTraits traits, SmuVsRanging ranging, double pulseBase, double start, double stop)
        {
        }
    }

    public class SmuISpotRangePredicate : ISmuIsRangePredicate
    {
        public SmuISpotRangePredicate(SmuTraits traits, SmuIsRanging ranging)
        {
        }
    }

    public class SmuISweepRangePredicate : ISmuIsRangePredicate
    {
        public SmuISweepRangePredicate(SmuTraits traits, SmuIsRanging ranging, double start, double stop)
        {
        }
    }

    public class SmuIPulseSpotRangePredicate : ISmuIsRangePredicate
    {
        public SmuIPulseSpotRangePredicate(SmuTraits traits, SmuIsRanging ranging, double pulseBase)
        {
        }
    }

    public class SmuIPulseSweepRangePredicate : ISmuIsRangePredicate
    {
        public SmuIPulseSweepRangePredicate(SmuTraits traits, SmuIsRanging ranging, double pulseBase, double start, double stop)
        {
        }
    }
}
