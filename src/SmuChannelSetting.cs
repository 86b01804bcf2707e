/*
 * Models one SMU channel setting: it holds a unit descriptor and an output mode, exposes them
 * through several interfaces, adjusts plot ranges for the unit's voltage and current data names,
 * and hands requested data names to subclass collectors. Explicit interface members read under a
 * lock on sync, while their public counterparts read without it. The Assign and AssignOutputOrder
 * methods store a value where there is a field for it, then call a Conform hook so the subclass
 * can adjust its own state. A unit whose qualifier fulfils VirtualSmuQualifier counts as
 * nullified: in that case Predicate returns false and Collect does nothing.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
 
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    public abstract class SmuChannelSetting<T> : InstrumentalSetting, ISmuChannelSetting<T>, ISmuDataName, ISmuChannelUnitSetting, IRangePredicate<Sample<string, string>, double, double>
    {
        /// <summary>
        /// Current unit descriptor; the constructor and Assign both pass it through ThrowForNull
        /// before storing it.
        /// </summary>
        private SmuDescriptor unit;
        private SmuOutputMode outputMode;
 
        protected SmuChannelSetting(ISetupContext context, SmuDescriptor unit, SmuOutputMode mode)
            : base(context)
        {
            this.unit = unit.ThrowForNull();
            this.outputMode = mode;
        }
 
        bool ISmuChannelSetting<T>.IsNull
        {
            // The interface path takes the lock; the public IsNull below reads the same value
            // without it.
            get { lock (sync) { return Nullified; } }
        }
 
        public bool IsNull
        {
            get { return Nullified; }
        }
 
        IDescriptor ISmuChannelSetting<T>.Unit
        {
            get { lock (sync) { return this.unit; } }
        }
 
        SmuDescriptor ISmuChannelUnitSetting.Unit
        {
            get { return this.unit; }
        }
 
        string ISmuDataName.VName
        {
            get { lock (sync) { return this.unit.VName; } }
        }
 
        string ISmuDataName.IName
        {
            get { lock (sync) { return this.unit.IName; } }
        }
 
        /// <summary>
        /// Not backed by a field here; the value comes from the subclass through
        /// PredicateOutputOrder.
        /// </summary>
        public int OutputOrder
        {
            get { return PredicateOutputOrder(); }
        }
 
        SmuOutputMode ISmuChannelSetting<T>.OutputMode
        {
            get { lock (sync) { return this.outputMode; } }
        }
 
        public SmuOutputMode OutputMode
        {
            get { return this.outputMode; }
        }
 
        public SmuOutputFunction OutputFunction
        {
            get { return PredicateOutputFunction(); }
        }
 
        T ISmuChannelSetting<T>.Function
        {
            get { lock (sync) { return GetFunction(); } }
        }
 
        ISmuPulseChannelSetting ISmuChannelSetting<T>.Pulse
        {
            get { lock (sync) { return GetPulse(); } }
        }
 
        ISmuDirectSampling ISmuChannelSetting<T>.DirectSampling
        {
            get { lock (sync) { return GetDirectSampling(); } }
        }
 
        public ISmuDirectSamplingOperator DirectSampling
        {
            get { return GetDirectSampling(); }
        }
 
        public ISmuChannelUnitSetting Assign(SmuDescriptor unit)
        {
            // The field is written before ConformToUnit runs, so the hook and the Unit property
            // already see the new descriptor.
            ConformToUnit(this.unit = unit.ThrowForNull());
            return this;
        }
 
        public ISmuChannelUnitSetting SyncUnitAssignment()
        {
            // Re-applies the stored unit to the subclass without changing it.
            ConformToUnit(this.unit);
            return this;
        }
 
        public ISmuChannelUnitSetting AssignOutputOrder(int value)
        {
            // The order is not stored in this class; OutputOrder later reads it back through
            // PredicateOutputOrder.
            ConformToOutputOrder(value);
            return this;
        }
 
        public ISmuChannelUnitSetting Assign(SmuOutputMode outputMode)
        {
            ConformToOutputMode(this.outputMode = outputMode);
            return this;
        }
 
        /// <summary>
        /// Matches the X name of data against the unit's VName, then its IName, and does the same
        /// for Y; a matching axis has its min and max passed through OperationRange, and its unit
        /// is set to Voltage or Current. For example, with data ("V1","I1") and a unit named V1/I1,
        /// X gets the voltage range and Y gets the current range. Returns true when the range or
        /// the unit changed.
        /// </summary>
        public bool Predicate(Sample<string, string> data, ref Range<double, double> range, ref Sample<PhysicalUnit, PhysicalUnit> unit)
        {
            // A virtual unit leaves both ref arguments untouched.
            if (Nullified) return false;
            // Copies are taken first because range and unit are reassigned below, and the final
            // comparison needs the values as they came in.
            var oldRange = new Range<double, double>(range);
            var oldUnit = new Sample<PhysicalUnit, PhysicalUnit>(unit);
            double min, max;
            if (data.X == this.unit.VName)
            {
                min = range.Minimum.X; max = range.Maximum.X;
                this.OperationRange.PredicateVRange(ref min, ref max);
                // Rebuilds the range, changing only the X bounds and carrying the Y bounds over
                // unchanged.
                range = new Range<double, double>(
                    new Sample<double, double>(min, range.Minimum.Y),
                    new Sample<double, double>(max, range.Maximum.Y));
                unit.X = PhysicalUnit.Voltage;
            }
            else if (data.X == this.unit.IName)
            {
                min = range.Minimum.X; max = range.Maximum.X;
                this.OperationRange.PredicateIRange(ref min, ref max);
                range = new Range<double, double>(
                    new Sample<double, double>(min, range.Minimum.Y),
                    new Sample<double, double>(max, range.Maximum.Y));
                unit.X = PhysicalUnit.Current;
            }
            // X and Y are checked independently, so one call can adjust both axes when both names
            // belong to this unit.
            if (data.Y == this.unit.VName)
            {
                min = range.Minimum.Y; max = range.Maximum.Y;
                this.OperationRange.PredicateVRange(ref min, ref max);
                // Rebuilds the range, changing only the Y bounds and keeping the X bounds, which
                // may already have been changed above.
                range = new Range<double, double>(
                    new Sample<double, double>(range.Minimum.X, min),
                    new Sample<double, double>(range.Maximum.X, max));
                unit.Y = PhysicalUnit.Voltage;
            }
            else if (data.Y == this.unit.IName)
            {
                min = range.Minimum.Y; max = range.Maximum.Y;
                this.OperationRange.PredicateIRange(ref min, ref max);
                range = new Range<double, double>(
                    new Sample<double, double>(range.Minimum.X, min),
                    new Sample<double, double>(range.Maximum.X, max));
                unit.Y = PhysicalUnit.Current;
            }
            return !range.Equals(oldRange) || !unit.Equals(oldUnit);
        }
 
        /// <summary>
        /// Looks up the unit's voltage and current names in data and chooses one collector:
        /// CollectVI when both are present, CollectV or CollectI when only one is present, and
        /// nothing when neither is. Each name that is handled is removed from data.
        /// </summary>
        public void Collect(StringCollection data, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators)
        {
            data.ThrowForNull();
            decoderEntries.ThrowForNull();
            generators.ThrowForNull();
            // The argument checks run before this test, so null arguments are rejected even for a
            // virtual unit.
            if (Nullified) return;
            var vDatum = data.Contains(this.unit.VName) 
                ? new DatumDescriptor(this.unit.VName, PhysicalUnit.Voltage) : null;
            var iDatum = data.Contains(this.unit.IName) 
                ? new DatumDescriptor(this.unit.IName, PhysicalUnit.Current) : null;
            // Both names go to a single CollectVI call rather than to separate CollectV and
            // CollectI calls.
            if (vDatum != null && iDatum != null)
            {
                this.CollectVI(vDatum, iDatum, decoderEntries, generators);
                data.Remove(vDatum.Name);
                data.Remove(iDatum.Name);
            }
            else if (vDatum != null)
            {
                this.CollectV(vDatum, decoderEntries, generators);
                data.Remove(vDatum.Name);
            }
            else if (iDatum != null)
            {
                this.CollectI(iDatum, decoderEntries, generators);
                data.Remove(iDatum.Name);
            }
        }
 
        /// <summary>
        /// True when the unit's qualifier fulfils a new VirtualSmuQualifier; Predicate and Collect
        /// then do nothing.
        /// </summary>
        protected bool Nullified { get { return this.unit.Qualifier.Fulfills(new VirtualSmuQualifier()); } }
 
        protected SmuDescriptor Unit { get { return this.unit; } }
 
        /// <summary>
        /// Supplies the voltage and current range adjustments that Predicate applies.
        /// </summary>
        protected abstract ISmuOperationRangePredicate OperationRange { get; }
 
        protected abstract int PredicateOutputOrder();
 
        protected abstract SmuOutputFunction PredicateOutputFunction();
 
        protected abstract T GetFunction();
 
        protected abstract ISmuPulseChannelSetting GetPulse();
 
        protected abstract ISmuDirectSamplingOperator GetDirectSampling();
 
        /// <summary>
        /// Called after a new unit is stored, and again by SyncUnitAssignment with the same unit.
        /// </summary>
        protected abstract void ConformToUnit(SmuDescriptor unit);
 
        protected abstract void ConformToOutputOrder(int value);
 
        protected abstract void ConformToOutputMode(SmuOutputMode mode);
 
        /// <summary>
        /// Chosen by Collect when data contains both the voltage and the current name.
        /// </summary>
        protected abstract void CollectVI(DatumDescriptor vDatum, DatumDescriptor iDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators);
 
        protected abstract void CollectV(DatumDescriptor vDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators);
 
        protected abstract void CollectI(DatumDescriptor iDatum, List<KeyValuePair<Channel, ChannelDataDecoder[]>> decoderEntries, List<ChannelDataGenerator> generators);
 
        /// <summary>
        /// True when the setting object also implements ISmuPulseOutputSetting.
        /// </summary>
        protected static bool IsPulsed(ChannelSetting<Smu> setting)
        {
            return setting is ISmuPulseOutputSetting;
        }
    }
}
