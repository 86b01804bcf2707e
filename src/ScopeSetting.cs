/*
 * Keeps the X and Y settings of a tracer scope (data descriptor, descriptor set, physical unit,
 * scale, range and an auto-ranging flag) in one cache object, and moves them to and from a nested
 * set store. Every member reads or writes that single cache. The explicit interface members lock
 * on sync, while the public members and Assign methods do not. Changing the datum runs the range
 * predicate, which may replace the unit and, when auto-ranging is on, the range.
 * ScopeSettingXferring walks the store as entry, then XData, YData, XAxis, YAxis (each axis with a
 * nested Range set), then AutoRanging, and applies the results through Assign.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;
using System;
using System.Collections.Generic;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {
    public class ScopeSetting<TX, TY> : InstrumentalSetting, ServiceInterface.IScopeSetting<TX, TY> {
        /// <summary>
        /// Shared default descriptor that InitializeCache puts on both axes of a new setting's
        /// datum.
        /// </summary>
        public static readonly IDescriptor EmptyDatum = CreateDescriptor(string.Empty);
        /// <summary>
        /// Shared default descriptor set that InitializeCache puts on both axes of Data.
        /// </summary>
        public static readonly IDescriptorSet EmptyData = CreateDescriptorSet(new string[] { string.Empty });

        /// <summary>
        /// Called with the current datum every time the datum changes, through either the interface
        /// setter or Assign(datum).
        /// </summary>
        private IRangePredicate<Sample<IDescriptor, IDescriptor>, TX, TY> ranging;
        /// <summary>
        /// Holds all state of this setting; InitializeCache creates it once in the constructor.
        /// </summary>
        private ServiceInterface.ScopeSetting<TX, TY> cache;

        /// <summary>
        /// Falls back to NullRangePredicate so that ranging is always set before PredicateRange can
        /// run.
        /// </summary>
        public ScopeSetting(ISetupContext context) : this(context, new NullRangePredicate<Sample<IDescriptor, IDescriptor>, TX, TY>()) {}

        /// <summary>
        /// ranging is passed through ThrowForNull before it is stored, because every later datum
        /// change calls it.
        /// </summary>
        public ScopeSetting(ISetupContext context, IRangePredicate<Sample<IDescriptor, IDescriptor>, TX, TY> ranging) : base(context) {
            this.ranging = Typesafe.ThrowForNull(ranging);
            // Fills every cache member with defaults, so getters have values before any Assign or
            // Read runs.
            InitializeCache(out this.cache);
        }

        /// <summary>
        /// The setter stores the datum and runs PredicateRange inside one lock, so other locked
        /// members never see the new datum without its derived unit and range.
        /// </summary>
        Sample<IDescriptor, IDescriptor> ServiceInterface.IScopeSetting<TX, TY>.Datum {
            get { lock(this.sync) return this.cache.Datum; }
            set {
                lock(this.sync) {
                    this.cache.Datum = Typesafe.ThrowForNull(value);
                    this.PredicateRange();
                }
            }
        }

        /// <summary>
        /// Read-only and unlocked; to change the datum from outside, callers use Assign(datum) or
        /// the interface setter.
        /// </summary>
        public Sample<IDescriptor, IDescriptor> Datum {
            get { return this.cache.Datum; }
        }

        /// <summary>
        /// Only Assign(data) changes Data, and it never triggers the range predicate.
        /// </summary>
        Sample<IDescriptorSet, IDescriptorSet> ServiceInterface.IScopeSetting<TX, TY>.Data {
            get { lock(this.sync) return this.cache.Data; }
        }

        public Sample<IDescriptorSet, IDescriptorSet> Data {
            get { return this.cache.Data; }
        }

        Sample<PhysicalUnit, PhysicalUnit> ServiceInterface.IScopeSetting<TX, TY>.Unit {
            get { lock(this.sync) return this.cache.Unit; }
        }

        /// <summary>
        /// Unlike Assign(unit), this setter takes no lock and does not pass the value through
        /// ThrowForNull.
        /// </summary>
        public Sample<PhysicalUnit, PhysicalUnit> Unit {
            get { return this.cache.Unit; }
            set {this.cache.Unit = value; }
        }

        /// <summary>
        /// Scale changes do not consult the predicate or AutoRanging.
        /// </summary>
        Sample<ScopeScale, ScopeScale> ServiceInterface.IScopeSetting<TX, TY>.Scale {
            get { lock(this.sync) return this.cache.Scale; }
            set { lock(this.sync) this.cache.Scale = value; }
        }

        public Sample<ScopeScale, ScopeScale> Scale {
            get { return this.cache.Scale; }
        }

        /// <summary>
        /// Setting the range here does not check AutoRanging, so a manual range is stored even
        /// while auto-ranging is on.
        /// </summary>
        Range<TX, TY> ServiceInterface.IScopeSetting<TX, TY>.Range {
            get { lock(this.sync) return this.cache.Range; }
            set { lock(this.sync) this.cache.Range = value; }
        }

        public Range<TX, TY> Range {
            get { return this.cache.Range; }
            set { this.cache.Range = value; }
        }

        /// <summary>
        /// Only controls whether PredicateRange writes the range; the predicate's unit is still
        /// applied when this is false.
        /// </summary>
        public bool AutoRanging {
            get { return this.cache.AutoRanging; }
            set { this.cache.AutoRanging = value; }
        }

        /// <summary>
        /// Does the same work as the interface Datum setter but without the lock, and returns this
        /// so calls can be chained.
        /// </summary>
        public ScopeSetting<TX, TY> Assign(Sample<IDescriptor, IDescriptor> datum) {
            this.cache.Datum = Typesafe.ThrowForNull(datum);
            this.PredicateRange();
            return this;
        }

        public ScopeSetting<TX, TY> Assign(Sample<IDescriptorSet, IDescriptorSet> data) {
            this.cache.Data = Typesafe.ThrowForNull(data);
            return this;
        }

        public ScopeSetting<TX, TY> Assign(Sample<PhysicalUnit, PhysicalUnit> unit) {
            this.cache.Unit = Typesafe.ThrowForNull(unit);
            return this;
        }

        public ScopeSetting<TX, TY> Assign(Sample<ScopeScale, ScopeScale> scale) {
            this.cache.Scale = Typesafe.ThrowForNull(scale);
            return this;
        }

        /// <summary>
        /// Unlike the other Assign overloads, the range is stored without ThrowForNull and triggers
        /// nothing.
        /// </summary>
        public ScopeSetting<TX, TY> Assign(Range<TX, TY> range) {
            this.cache.Range = range;
            return this;
        }

        public ScopeSetting<TX, TY> AssignAutoRanging(bool value) {
            this.cache.AutoRanging = value;
            return this;
        }

        protected override void CollectSetting(List<ICommandCache> commands) {
            // No commands; nothing to do.
        }

        /// <summary>
        /// Hands the predicate copies of the current range and unit by ref. If it returns false,
        /// neither is stored. If it returns true with AutoRanging false, only the unit is written
        /// back and the range stays as it was.
        /// </summary>
        private void PredicateRange() {
            Range<TX, TY> range = this.cache.Range;
            Sample<PhysicalUnit, PhysicalUnit> unit = this.cache.Unit;

            if(this.ranging.Predicate(this.cache.Datum, ref range, ref unit)) {
                if(this.cache.AutoRanging) {
                    this.cache.Range = range;
                }

                this.cache.Unit = unit;
            }
        }

        /// <summary>
        /// Defaults are an empty descriptor on both axes, PhysicalUnit.None, linear scale on both
        /// axes, a default-constructed range, and auto-ranging on.
        /// </summary>
        private static void InitializeCache(out ServiceInterface.ScopeSetting<TX, TY> cache) {
            cache = new ServiceInterface.ScopeSetting<TX, TY>();

            cache.Datum = new Sample<IDescriptor, IDescriptor>(EmptyDatum, EmptyDatum);
            cache.Data = new Sample<IDescriptorSet, IDescriptorSet>(EmptyData, EmptyData);
            cache.Unit = new Sample<PhysicalUnit, PhysicalUnit>(PhysicalUnit.None, PhysicalUnit.None);
            cache.Scale = new Sample<ScopeScale, ScopeScale>(ScopeScale.LinearScale, ScopeScale.LinearScale);
            cache.Range = new Range<TX, TY>();
            cache.AutoRanging = true;
        }
    }

    public static class ScopeSettingXferring {
        // ScopeSetting::Read()
        public static void Read(XferArgs<ISetReader, TracerSettingXferEntry.ScopeEntry> xfer, ref ScopeSetting<double, double> setting) {
            // The locals start from the setting's current values; minimum and maximum each carry
            // the X and Y ends of the range.
            Sample<IDescriptor, IDescriptor>             datum   = setting.Datum;
            Sample<PhysicalUnit, PhysicalUnit>           unit    = setting.Unit;
            Sample<ScopeScale, ScopeScale>               scale   = setting.Scale;
            Sample<double, double>                       minimum = setting.Range.Minimum, maximum = setting.Range.Maximum;
            bool                                         rangingIsAuto = setting.AutoRanging;

            ISetReader nSet = null, set = null;
            IElementReader<bool> element;

            // Here nSet is the scope entry's set and set is its child, which is the reverse of the
            // naming in Write.
            xfer.IO.Get(xfer.Entry.ToString(), ref nSet);

            nSet.Get(xfer.Entry.XData.ToString(), ref set); {
                datum.X = Read(set, xfer.Entry.XData.Identifier, datum.X);
                unit.X = Read(set, xfer.Entry.XData.Unit, unit.X);
            }

            nSet.Get(xfer.Entry.YData.ToString(), ref set); {
                datum.Y = Read(set, xfer.Entry.YData.Identifier, datum.Y);
                unit.Y = Read(set, xfer.Entry.YData.Unit, unit.Y);
            }

            nSet.Get(xfer.Entry.XAxis.ToString(), ref set); {
                scale.X = Read(set, xfer.Entry.XAxis.Scale, scale.X);
                // set is replaced by its own Range child, so later reads in this block use the
                // range subset; the next nSet.Get assigns set again.
                set.Get(xfer.Entry.XAxis.Range.ToString(), ref set); {
                    minimum.X = Read(set, xfer.Entry.XAxis.Range.InitialPoint, minimum.X);
                    maximum.X = Read(set, xfer.Entry.XAxis.Range.TerminalPoint, maximum.X);
                }
            }

            nSet.Get(xfer.Entry.YAxis.ToString(), ref set); {
                scale.Y = Read(set, xfer.Entry.YAxis.Scale, scale.Y);
                set.Get(xfer.Entry.YAxis.Range.ToString(), ref set); {
                    minimum.Y = Read(set, xfer.Entry.YAxis.Range.InitialPoint, minimum.Y);
                    maximum.Y = Read(set, xfer.Entry.YAxis.Range.TerminalPoint, maximum.Y);
                }
            }

            // Reset before the lookup because element is null-checked afterwards: a null result
            // keeps the current AutoRanging value. No other element read here is checked this way.
            element = null;
            nSet.Get(xfer.Entry.AutoRanging.ToString(), ref element);

            if(element != null) {
                rangingIsAuto = element.Read(new BoolParser());
            }

            // The datum is assigned first, and its PredicateRange runs with the old AutoRanging
            // flag. The unit, scale and range read from the store are assigned next and overwrite
            // whatever the predicate produced. AutoRanging comes last.
            setting.Assign(datum);
            setting.Assign(unit);
            setting.Assign(scale);
            // Rebuilds the range from the initial points (minimum) and terminal points (maximum)
            // of both axes.
            setting.Assign(new Range<double, double>(minimum, maximum));
            setting.AssignAutoRanging(rangingIsAuto);
        }

        // ScopeSetting::Write()
        public static void Write(XferArgs<ISetWriter, TracerSettingXferEntry.ScopeEntry> xfer, ScopeSetting<double, double> setting) {
            ISetWriter set = null;

            // Mirrors the layout that Read walks, so both methods must change together when the
            // layout changes.
            xfer.IO.Get(xfer.Entry.ToString(), ref set); {
                ISetWriter nSet = null;

                set.Get(xfer.Entry.XData.ToString(), ref nSet); {
                    Write(nSet, xfer.Entry.XData.Identifier, setting.Datum.X);
                    Write(nSet, xfer.Entry.XData.Unit, setting.Unit.X);
                }

                set.Get(xfer.Entry.YData.ToString(), ref nSet); {
                    Write(nSet, xfer.Entry.YData.Identifier, setting.Datum.Y);
                    Write(nSet, xfer.Entry.YData.Unit, setting.Unit.Y);
                }

                set.Get(xfer.Entry.XAxis.ToString(), ref nSet); {
                    Write(nSet, xfer.Entry.XAxis.Scale, setting.Scale.X);

                    // nSet is replaced by its Range child; the next set.Get starts again from the
                    // entry set.
                    nSet.Get(xfer.Entry.XAxis.Range.ToString(), ref nSet); {
                        Write(nSet, xfer.Entry.XAxis.Range.InitialPoint, setting.Range.Minimum.X);
                        Write(nSet, xfer.Entry.XAxis.Range.TerminalPoint, setting.Range.Maximum.X);
                    }
                }

                set.Get(xfer.Entry.YAxis.ToString(), ref nSet); {
                    Write(nSet, xfer.Entry.YAxis.Scale, setting.Scale.Y);

                    nSet.Get(xfer.Entry.YAxis.Range.ToString(), ref nSet); {
                        Write(nSet, xfer.Entry.YAxis.Range.InitialPoint, setting.Range.Minimum.Y);
                        Write(nSet, xfer.Entry.YAxis.Range.TerminalPoint, setting.Range.Maximum.Y);
                    }
                }
            }

            // Written to the entry set as a sibling of the axis sets, which is where Read looks
            // for it.
            IElementWriter<bool> element = null;
            set.Get(xfer.Entry.AutoRanging.ToString(), ref element);

            element.Write(new BoolTextizer(), setting.AutoRanging);
        }

        /// <summary>
        /// Each Read helper fetches the element named by the entry from reader and returns the
        /// result of parsing it with a parser for that type.
        /// </summary>
        private static IDescriptor Read(ISetReader reader, UnitaryXferEntry entry, IDescriptor value) {
            IElementReader<IDescriptor> element = null;

            reader.Get(entry.ToString(), ref element);

            return value = element.Read(new DescriptorNameParser());
        }

        private static PhysicalUnit Read(ISetReader reader, UnitaryXferEntry entry, PhysicalUnit value) {
            IElementReader<PhysicalUnit> element = null;

            reader.Get(entry.ToString(), ref element);

            return value = element.Read(new PhysicalUnitParser());
        }

        /// <summary>
        /// EnumParser here must match the EnumTextizer used in the ScopeScale Write helper, so that
        /// written files read back.
        /// </summary>
        private static ScopeScale Read(ISetReader reader, UnitaryXferEntry entry, ScopeScale value) {
            IElementReader<ScopeScale> element = null;

            reader.Get(entry.ToString(), ref element);

            return value = element.Read(new EnumParser<ScopeScale>());
        }

        private static double Read(ISetReader reader, UnitaryXferEntry entry, double value) {
            IElementReader<double> element = null;

            reader.Get(entry.ToString(), ref element);

            return value = element.Read(new DoubleParser());
        }

        /// <summary>
        /// Each Write helper fetches the named element and formats the value with the textizer that
        /// pairs with the parser in the matching Read helper (descriptor name, physical unit, enum,
        /// double).
        /// </summary>
        private static void Write(ISetWriter writer, UnitaryXferEntry entry, IDescriptor value) {
            IElementWriter<IDescriptor> element = null;

            writer.Get(entry.ToString(), ref element);

            element.Write(new DescriptorNameTextizer(), value);
        }

        private static void Write(ISetWriter writer, UnitaryXferEntry entry, PhysicalUnit value) {
            IElementWriter<PhysicalUnit> element = null;

            writer.Get(entry.ToString(), ref element);

            element.Write(new PhysicalUnitTextizer(), value);
        }

        private static void Write(ISetWriter writer, UnitaryXferEntry entry, ScopeScale value) {
            IElementWriter<ScopeScale> element = null;

            writer.Get(entry.ToString(), ref element);

            element.Write(new EnumTextizer<ScopeScale>(), value);
        }

        private static void Write(ISetWriter writer, UnitaryXferEntry entry, double value) {
            IElementWriter<double> element = null;

            writer.Get(entry.ToString(), ref element);

            element.Write(new DoubleTextizer(), value);
        }
    }
}
