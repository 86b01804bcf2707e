/*
 * Holds an ordered list of SMU bias channel settings, each built with this object's context and
 * pulse timing, and exposes it through interface members that lock on sync and public members that
 * do not. Channels are added, inserted, swapped, removed or sorted by output order, and are looked
 * up by unit name. Range predicates, stillness tests, command collection and reading or writing
 * settings all walk the channels in list order and delegate to them. Read restores only channels
 * that already exist in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {
	public class SmuBiasSetting : InstrumentalSetting,
		ISmuBiasSetting,
		IRangePredicate<Sample<string, string>, double, double> {
		//==================================================
		private List<SmuIvBiasChannelSetting> channels;
		private ISmuPulseTimingConformable pulseTiming;

		public SmuBiasSetting(ISetupContext context, ISmuPulseTimingConformable pulseTiming)
			: base(context) {
			channels = new List<SmuIvBiasChannelSetting>();
			// A null pulse timing becomes a NullSmuPulseTimingConformity, so channels created
			// later never receive null.
			this.pulseTiming =
				pulseTiming != null ? pulseTiming : new NullSmuPulseTimingConformity();
		}

		//==================================================
		// ISmuBiasSetting
		int ISmuBiasSetting.Count {
			// Interface members take the sync lock, while the public counterparts below read the
			// list without it.
			get { lock (sync) { return channels.Count; } }
		}

		public int Count {
			get { return channels.Count; }
		}

		ISmuChannelSetting<ISmuBiasChannelSetting> ISmuBiasSetting.this[int index] {
			get { lock (sync) { return channels[index]; } }
		}

		public SmuIvBiasChannelSetting this[int index] {
			get { return channels[index]; }
		}

		ISmuChannelSetting<ISmuBiasChannelSetting> ISmuBiasSetting.this[IDescriptor unit] {
			get {
				lock (sync) {
					// Matches by unit name, not descriptor equality; if no channel has that name,
					// this throws ArgumentException instead of returning null.
					SmuIvBiasChannelSetting channel = Find(Typesafe.ThrowForNull(unit));
					if (channel == null) {
						throw new ArgumentException();
					}
					return channel;
				}
			}
		}

		public SmuIvBiasChannelSetting this[SmuDescriptor unit] {
			get {
				SmuIvBiasChannelSetting channel = Find(Typesafe.ThrowForNull(unit));
				if (channel == null) {
					throw new ArgumentException();
				}
				return channel;
			}
		}

		IDescriptorSet ISmuBiasSetting.EnumerateUnits() {
			lock (sync) {
				DescriptorSet units = new DescriptorSet();
				for (int i = 0; i < channels.Count; i++) {
					ISmuChannelUnitSetting channel = channels[i];
					units.Add(channel.Unit);
				}
				return units;
			}
		}

		/// <summary>
		/// List.Sort is not stable, so channels with equal OutputOrder may change their relative
		/// order.
		/// </summary>
		public void SortByReverseOutputOrder() {
			channels.Sort(CompareByReverseOutputOrder);
		}

		public int IndexOf(SmuDescriptor unit) {
			// Compares with Equals on the descriptor rather than by name, and returns -1 when no
			// channel matches.
			for (int i = 0; i < channels.Count; i++) {
				ISmuChannelUnitSetting channel = channels[i];
				if (channel.Unit.Equals(unit)) {
					return i;
				}
			}
			return -1;
		}

		public void Clear() {
			channels.Clear();
		}

		public SmuIvBiasChannelSetting Add(SmuDescriptor unit, SmuOutputMode mode) {
			// Adding a unit whose name already has a channel throws ArgumentException.
			if (Find(Typesafe.ThrowForNull(unit)) != null) {
				throw new ArgumentException();
			}
			SmuIvBiasChannelSetting channel =
				new SmuIvBiasChannelSetting(Context, unit, mode, pulseTiming);
			channels.Add(channel);
			return channel;
		}

		public SmuIvBiasChannelSetting Insert(int index, SmuDescriptor unit, SmuOutputMode mode) {
			// An index equal to Count is accepted and appends at the end.
			if (index < 0 || index > channels.Count) {
				throw new ArgumentOutOfRangeException();
			}
			SmuIvBiasChannelSetting channel =
				new SmuIvBiasChannelSetting(Context, Typesafe.ThrowForNull(unit), mode, pulseTiming);
			channels.Insert(index, channel);
			return channel;
		}

		public void Swap(int aIndex, int bIndex) {
			if (Math.Min(aIndex, bIndex) < 0 || Math.Max(aIndex, bIndex) >= channels.Count) {
				throw new ArgumentOutOfRangeException();
			}
			if (aIndex == bIndex) {
				return;
			}
			SmuIvBiasChannelSetting a = channels[aIndex];
			SmuIvBiasChannelSetting b = channels[bIndex];
			// Each remove-then-insert keeps the length the same, so bIndex still points at b's
			// slot; for example, [A,B,C] with Swap(0,2) becomes [C,B,C], then [C,B,A].
			channels.RemoveAt(aIndex);
			channels.Insert(aIndex, b);
			channels.RemoveAt(bIndex);
			channels.Insert(bIndex, a);
		}

		public SmuIvBiasChannelSetting RemoveAt(int index) {
			if (index < 0 || index >= channels.Count) {
				throw new ArgumentOutOfRangeException();
			}
			SmuIvBiasChannelSetting channel = channels[index];
			channels.RemoveAt(index);
			return channel;
		}

		public bool Predicate(
			Sample<string, string> data,
			ref Range<double, double> range,
			ref Sample<PhysicalUnit, PhysicalUnit> unit) {
			bool applicable = false;
			// Every channel is asked, even after one returns true, and each receives the same ref
			// range and unit in turn; the result is true if any channel applies.
			for (int i = 0; i < channels.Count; i++) {
				applicable |= channels[i].Predicate(data, ref range, ref unit);
			}
			return applicable;
		}
		//==================================================
		public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.BiasEntry> xfer) {
			ICollectionReader set = null;
			xfer.IO.Get(xfer.Entry.ToString(), ref set);
			// Only the first min(Count, ItemCount) channels are read; for example, 3 channels with
			// 2 stored items reads channels 0 and 1, and channel 2 keeps its values.
			for (int i = 0, j = Math.Min(channels.Count, set.ItemCount); i < j; i++) {
				ISetReader channel = null;
				set.Get(i, ref channel);
				channels[i].Read(
					Xfer.Argue(channel,
					xfer.Entry.Channel));
			}
		}

		public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.BiasEntry> xfer) {
			ICollectionWriter set = null;
			xfer.IO.Get(xfer.Entry.ToString(), ref set);
			for (int i = 0, j = channels.Count; i < j; i++) {
				ISetWriter channel = null;
				// Each iteration requests its writer from the collection by the channel entry's
				// string key, not by index.
				set.Get(xfer.Entry.Channel.ToString(),
					ref channel);
				channels[i].Write(
					Xfer.Argue(channel,
					xfer.Entry.Channel));
			}
		}

		/// <summary>
		/// Affects only channels created afterwards, because existing channels were constructed
		/// with the earlier timing object; returns this so calls can be chained.
		/// </summary>
		public SmuBiasSetting Associate(ISmuPulseTimingConformable timing) {
			pulseTiming =
				timing != null ? timing : new NullSmuPulseTimingConformity();
			return this;
		}

		public bool TestStillness() {
			// Stops at the first channel that is not still, and returns true for an empty list.
			for (int i = 0; i < channels.Count; i++) {
				if (!channels[i].TestStillness()) {
					return false;
				}
			}
			return true;
		}
		//==================================================
		// InstrumentalSetting
		protected override void CollectSetting(List<ICommandCache> commands) {
			// Channels append their commands in list order, so the current order of the list
			// determines command order.
			for (int i = 0; i < channels.Count; i++) {
				channels[i].Collect(commands);
			}
		}
		//--------------------------------------------------
		private SmuIvBiasChannelSetting Find(IDescriptor unit) {
			// String == is an ordinal, case-sensitive comparison.
			string name = unit.Name;
			for (int i = 0; i < channels.Count; i++) {
				ISmuChannelUnitSetting channel = channels[i];
				if (channel.Unit.Name == name) {
					return channels[i];
				}
			}
			return null;
		}

		//==================================================
		private static int CompareByReverseOutputOrder(SmuIvBiasChannelSetting x, SmuIvBiasChannelSetting y) {
			// Subtracts x from y so a larger OutputOrder sorts first; for x=1 and y=3 the result
			// is 2, placing y before x.
			return y.OutputOrder - x.OutputOrder;
		}
		//==================================================
	}
}
