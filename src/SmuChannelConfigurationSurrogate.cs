/*
 * Keeps a tracer test's SMU channel settings and its scope display in step as channel assignments
 * change. The constructor gathers the primary sweep channel, the secondary sweep channel and the
 * bias channels into one list. The ActFor methods edit those settings and that list when a unit,
 * mode, function or data name is swapped, inserted, moved or removed. All of them except the data
 * name swap clear the aligned flag when they act, until Align hands out output orders again. The
 * scope's data names, its plotted X/Y datum with physical units, and the pulsed flags on the
 * common and primary sweep settings are recomputed by walking the channel list.
 */
using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {

public class SmuChannelConfigurationSurrogate : ISmuChannelConfigurationSurrogate {
    private ScopeSetting<double,double> scope;
    private SmuCommonSetting common;
    private SmuPrimarySweepSetting primarySweep;
    private SmuSecondarySweepSetting secondarySweep;
    private SmuBiasSetting bias;
    private IArithmeticChannelSetting arithmetics;
    /// <summary>
    /// Primary sweep channel, then secondary sweep channel, then bias channels; bias entries added
    /// or removed later are added to or removed from this list as well, so it stays in step with
    /// bias.
    /// </summary>
    private List<ISmuChannelUnitSetting> channels;
    /// <summary>
    /// True only between a call to Align and the next assignment change.
    /// </summary>
    private bool aligned;

    public SmuChannelConfigurationSurrogate(ScopeSetting<double,double> scope, SmuCommonSetting common, SmuPrimarySweepSetting primarySweep, SmuSecondarySweepSetting secondarySweep, SmuBiasSetting bias) :
        this(scope, common, primarySweep, secondarySweep, bias, new NullArithmeticSetting()) {}

    public SmuChannelConfigurationSurrogate(ScopeSetting<double,double> scope, SmuCommonSetting common, SmuPrimarySweepSetting primarySweep, SmuSecondarySweepSetting secondarySweep, SmuBiasSetting bias, IArithmeticChannelSetting arithmetics) {
        this.scope = Typesafe.ThrowForNull(scope);
        this.common = Typesafe.ThrowForNull(common);
        this.primarySweep = Typesafe.ThrowForNull(primarySweep);
        this.secondarySweep = Typesafe.ThrowForNull(secondarySweep);
        this.bias = Typesafe.ThrowForNull(bias);
        this.arithmetics = Typesafe.ThrowForNull(arithmetics);
        // An arithmetic ID change renames a data column, so the data set is rebuilt with the new
        // IDs and the datum is reset to the first assigned unit's voltage and current.
        this.arithmetics.IdChanged += delegate(object sender, EventArgs args) { UpdateScopeData(); UpdateScopeDatum(); };
        this.channels = new List<ISmuChannelUnitSetting>();
        // Order matters: FindFirstAssignedUnit and EnumerateChannelData walk this list, so the
        // primary sweep unit supplies the default datum and comes first in the data set.
        this.channels.Add(this.primarySweep.Channel);
        this.channels.Add(this.secondarySweep.Channel);
        for (int i = 0; i < this.bias.Count; i++) {
            this.channels.Add(this.bias[i]);
        }
        this.aligned = false;
    }

    public bool Aligned {
        get { return aligned; }
    }

    /// <summary>
    /// Gives each channel whose unit appears in order its position there as output order, then
    /// reorders the bias collection by that order.
    /// </summary>
    public void Align(List<SmuDescriptor> order) {
        for (int i = 0, output = 1; i < channels.Count; i++) {
            ISmuChannelUnitSetting channel = channels[i];
            int index = order.IndexOf(channel.Unit);
            if (index >= 0) {
                // output starts at 1, so positions are 1-based: with order [A, B, C] a channel on
                // C gets 3, and a channel whose unit is absent from order is not touched.
                channel.SyncUnitAssignment().AssignOutputOrder(output + index);
            }
        }
        // Only the bias collection is resorted; the channels list keeps its own order.
        bias.SortByReverseOutputOrder();
        aligned = true;
    }

    /// <summary>
    /// Exchanges two units: the channel holding assigned.Unit is given released, and the channel
    /// holding released is given assigned.Unit.
    /// </summary>
    public void ActForUnitSwap(SmuChannelAssignment assigned, SmuDescriptor released) {
        if (Typesafe.ThrowForNull(assigned).Unit.Equals(Typesafe.ThrowForNull(released))) {
            return;
        }
        aligned = false;
        // Both counters start at -1 and reach 0 on their first hit, so the loop stops once one
        // channel of each kind is rewritten; the else-if stops a just-rewritten channel, which now
        // holds released, from being swapped straight back in the same pass.
        for (int i = 0, assign = -1, release = -1; i < channels.Count && (assign < 0 || release < 0); i++) {
            ISmuChannelUnitSetting channel = channels[i];
            if (!channel.IsNull) {
                if (channel.Unit.Equals(assigned.Unit)) {
                    channel.Assign(released);
                    assign++;
                } else if (channel.Unit.Equals(released)) {
                    channel.Assign(assigned.Unit);
                    release++;
                }
            }
        }
    }

    public void ActForDataNameSwap(string assigned, string released) {
        if (Typesafe.ThrowForNull(assigned) == Typesafe.ThrowForNull(released)) {
            return;
        }
        // The data set is rebuilt first, then X and Y each move from released to assigned where
        // they named it; the scope is written back only if an axis changed. Example: datum (V1,
        // I1), released V1, assigned V2 gives (V2, I1).
        UpdateScopeData();
        Sample<IDescriptor,IDescriptor> datum = scope.Datum;
        if (SwapDatum(ref datum, assigned, released)) {
            scope.Assign(datum);
        }
    }

    /// <summary>
    /// Sets the new mode on every channel using assigned.Unit, then turns pulsing on if any
    /// assigned channel is in one of the two CV modes.
    /// </summary>
    public void ActForModeSwap(SmuChannelAssignment assigned, SmuOutputMode released) {
        if (Typesafe.ThrowForNull(assigned).Mode == released) {
            return;
        }
        aligned = false;
        int count = 0;
        SmuDescriptor unit = assigned.Unit;
        for (int i = 0; i < channels.Count; i++) {
            ISmuChannelUnitSetting channel = channels[i];
            if (!channel.IsNull) {
                if (channel.Unit.Equals(unit)) {
                    channel.Assign(assigned.Mode);
                }
                // Counted after the mode update, so a channel just switched into or out of a CV
                // mode is reflected; same test as CountPulsedChannels.
                switch (channel.OutputMode) {
                    case SmuOutputMode.CV_AFTER_MSMT_DELAY:
                    case SmuOutputMode.CV_BEFORE_MSMT_DELAY:
                        count++;
                        break;
                }
            }
        }
        SwitchPulsing(count > 0);
    }

    /// <summary>
    /// Moves assigned.Unit into the slot for its new function first, then vacates the slot of the
    /// released function.
    /// </summary>
    public void ActForFunctionSwap(SmuChannelAssignment assigned, SmuOutputFunction released) {
        if (Typesafe.ThrowForNull(assigned).Function == released) {
            return;
        }
        aligned = false;
        switch (assigned.Function) {
            case SmuOutputFunction.PRIMARY_SWEEP:
                primarySweep.Channel.Assign(assigned.Unit).Assign(assigned.Mode);
                break;
            case SmuOutputFunction.SECONDARY_SWEEP:
                secondarySweep.Channel.Assign(assigned.Unit).Assign(assigned.Mode);
                break;
            case SmuOutputFunction.BIAS:
                int index = bias.IndexOf(assigned.Unit);
                if (index < 0) {
                    // A new bias entry is also appended to channels, after the sweep channels and
                    // earlier bias entries.
                    channels.Add(bias.Add(assigned.Unit, assigned.Mode));
                } else {
                    bias[index].Assign(assigned.Mode);
                }
                break;
        }
        switch (released) {
            case SmuOutputFunction.PRIMARY_SWEEP:
                // The vacated sweep slot gets a fresh virtual descriptor instead of null.
                primarySweep.Channel.Assign(SmuDescriptor.CreateVirtual());
                break;
            case SmuOutputFunction.SECONDARY_SWEEP:
                secondarySweep.Channel.Assign(SmuDescriptor.CreateVirtual());
                break;
            case SmuOutputFunction.BIAS:
                // Looking up assigned.Unit finds the bias entry the unit held before; a
                // bias-to-bias move never reaches here because equal functions return early.
                int index = bias.IndexOf(assigned.Unit);
                if (index >= 0) {
                    channels.Remove(bias.RemoveAt(index));
                }
                break;
        }
    }

    /// <summary>
    /// Trades two units between function slots: the channel with assigned's function holding
    /// replaced's unit takes assigned's unit and mode, and the channel with replaced's function
    /// holding assigned's unit takes replaced's unit and mode.
    /// </summary>
    public void ActForFunctionSwap(SmuChannelAssignment assigned, SmuChannelAssignment replaced) {
        if (Typesafe.ThrowForNull(assigned) == Typesafe.ThrowForNull(replaced)) {
            return;
        }
        aligned = false;
        for (int i = 0; i < channels.Count; i++) {
            ISmuChannelUnitSetting channel = channels[i];
            if ((channel.OutputFunction == assigned.Function) && channel.Unit.Equals(replaced.Unit)) {
                channel.Assign(assigned.Unit).Assign(assigned.Mode);
            } else if ((channel.OutputFunction == replaced.Function) && channel.Unit.Equals(assigned.Unit)) {
                channel.Assign(replaced.Unit).Assign(replaced.Mode);
            }
        }
    }

    /// <summary>
    /// Puts the added unit into its function's slot, then rebuilds the scope data, resets the datum
    /// and recomputes pulsing from all channels.
    /// </summary>
    public void ActForInsertion(int index, SmuChannelAssignment added) {
        aligned = false;
        switch (Typesafe.ThrowForNull(added).Function) {
            case SmuOutputFunction.PRIMARY_SWEEP:
                primarySweep.Channel.Assign(added.Unit).Assign(added.Mode);
                break;
            case SmuOutputFunction.SECONDARY_SWEEP:
                secondarySweep.Channel.Assign(added.Unit).Assign(added.Mode);
                break;
            case SmuOutputFunction.BIAS:
                int position = bias.IndexOf(added.Unit);
                if (position < 0) {
                    channels.Add(bias.Add(added.Unit, added.Mode));
                } else {
                    // An existing bias entry for this unit is rewritten in place, not duplicated.
                    bias[position].Assign(added.Unit).Assign(added.Mode);
                }
                break;
        }
        UpdateScopeData();
        // With no removed unit this takes the AssignDatum path: X becomes the first assigned
        // unit's voltage name, Y its current name; if no channel is assigned the datum stays as it
        // was.
        UpdateScopeDatum();
        SwitchPulsing(CountPulsedChannels() > 0);
    }

    public void ActForRemoval(SmuChannelAssignment removed) {
        aligned = false;
        switch (Typesafe.ThrowForNull(removed).Function) {
            case SmuOutputFunction.PRIMARY_SWEEP:
                primarySweep.Channel.Assign(SmuDescriptor.CreateVirtual());
                break;
            case SmuOutputFunction.SECONDARY_SWEEP:
                secondarySweep.Channel.Assign(SmuDescriptor.CreateVirtual());
                break;
            case SmuOutputFunction.BIAS:
                int index = bias.IndexOf(removed.Unit);
                if (index >= 0) {
                    channels.Remove(bias.RemoveAt(index));
                }
                break;
        }
        // must be in the order
        UpdateScopeDatum(removed.Unit);
        // The datum is redirected away from the removed unit's names before the data set is
        // rebuilt.
        UpdateScopeData();
        SwitchPulsing(CountPulsedChannels() > 0);
    }

    /// <summary>
    /// Moving a channel changes only alignment; output orders come from the next Align call.
    /// </summary>
    public void ActForMovement(int from, int to) {
        aligned = false;
    }

    private void UpdateScopeData() {
        Sample<IDescriptorSet,IDescriptorSet> data = scope.Data;
        // X and Y share one descriptor set, so both axes offer the same choices.
        data.Y = data.X = EnumerateChannelData();
        scope.Assign(data);
    }

    private void UpdateScopeDatum() {
        UpdateScopeDatum(null);
    }

    private void UpdateScopeDatum(SmuDescriptor removed) {
        Sample<IDescriptor,IDescriptor> datum = scope.Datum;
        Sample<PhysicalUnit,PhysicalUnit> unit = scope.Unit;
        // Datum and unit are edited through ref and written back together only when SwapDatum
        // reports a change.
        if (SwapDatum(ref datum, ref unit, FindFirstAssignedUnit(), removed)) {
            scope.Assign(datum).Assign(unit);
        }
    }

    /// <summary>
    /// Returns the unit of the first non-null channel in list order, so primary sweep first, or
    /// null if every channel is null.
    /// </summary>
    private SmuDescriptor FindFirstAssignedUnit() {
        for (int i = 0; i < channels.Count; i++) {
            ISmuChannelUnitSetting channel = channels[i];
            if (!channel.IsNull) {
                return channel.Unit;
            }
        }
        return null;
    }

    /// <summary>
    /// Each non-null channel adds its voltage then current name, skipping names already present, as
    /// when two channels share a unit; enabled arithmetic IDs follow. Example: channels on A and B
    /// plus one enabled operation give A.V, A.I, B.V, B.I, then the operation ID.
    /// </summary>
    private IDescriptorSet EnumerateChannelData() {
        DescriptorSet set = new DescriptorSet();
        for (int i = 0; i < channels.Count; i++) {
            ISmuChannelUnitSetting channel = channels[i];
            if (!channel.IsNull) {
                SmuDescriptor unit = channel.Unit;
                Descriptor vDatum = new Descriptor(unit.VName);
                Descriptor iDatum = new Descriptor(unit.IName);
                if (!set.Contains(vDatum)) {
                    set.Add(vDatum);
                }
                if (!set.Contains(iDatum)) {
                    set.Add(iDatum);
                }
            }
        }
        for (int i = 0; i < arithmetics.Count; i++) {
            ArithmeticBinomialOperation operation = arithmetics[i];
            Descriptor result = new Descriptor(operation.ID);
            // Disabled operations are left out of the set.
            if (operation.Enabled && !set.Contains(result)) {
                set.Add(result);
            }
        }
        return set;
    }

    /// <summary>
    /// Counts non-null channels in either CV mode; callers turn pulsing on for any count above
    /// zero.
    /// </summary>
    private int CountPulsedChannels() {
        int count = 0;
        for (int i = 0; i < channels.Count; i++) {
            ISmuChannelUnitSetting channel = channels[i];
            if (!channel.IsNull) {
                switch (channel.OutputMode) {
                    case SmuOutputMode.CV_AFTER_MSMT_DELAY:
                    case SmuOutputMode.CV_BEFORE_MSMT_DELAY:
                        count ++;
                        break;
                    default:
                        break;
                }
            }
        }
        return count;
    }

    private void SwitchPulsing(bool pulsed) {
        // The common and primary sweep settings always get the same value here.
        common.Pulsed = pulsed;
        primarySweep.Pulsed = pulsed;
    }

    private static bool SwapDatum(ref Sample<IDescriptor,IDescriptor> datum, string assigned, string released) {
        // Non-short-circuit | makes Y checked even when X already matched; || would leave Y naming
        // released when both axes did.
        return SwapDatumX(ref datum, assigned, released) | SwapDatumY(ref datum, assigned, released);
    }

    private static bool SwapDatumX(ref Sample<IDescriptor,IDescriptor> datum, string assigned, string released) {
        if (datum.X.Name == released) {
            datum.X = new Descriptor(assigned);
            return true;
        }
        return false;
    }

    private static bool SwapDatumY(ref Sample<IDescriptor,IDescriptor> datum, string assigned, string released) {
        if (datum.Y.Name == released) {
            datum.Y = new Descriptor(assigned);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Four paths: both units known renames matching axes; only assigned overwrites both axes with
    /// its voltage and current; only released blanks matching axes; neither changes nothing.
    /// </summary>
    private static bool SwapDatum(ref Sample<IDescriptor,IDescriptor> datum, ref Sample<PhysicalUnit,PhysicalUnit> unit, SmuDescriptor assigned, SmuDescriptor released) {
        if (assigned != null) {
            if (released != null) {
                return SwapDatumX(ref datum, ref unit, assigned, released) | SwapDatumY(ref datum, ref unit, assigned, released);
            }
            return AssignDatum(ref datum, ref unit, assigned);
        }
        if (released != null) {
            return EmptyDatumX(ref datum, ref unit, released) | EmptyDatumY(ref datum, ref unit, released);
        }
        return false;
    }

    private static bool SwapDatumX(ref Sample<IDescriptor,IDescriptor> datum, ref Sample<PhysicalUnit,PhysicalUnit> unit, SmuDescriptor assigned, SmuDescriptor released) {
        // The voltage name is tested before the current name, and the physical unit follows
        // whichever matched: an X naming released's voltage becomes assigned's voltage with
        // Voltage.
        if (datum.X.Name == released.VName) {
            datum.X = new Descriptor(assigned.VName);
            unit.X = PhysicalUnit.Voltage;
            return true;
        }
        if (datum.X.Name == released.IName) {
            datum.X = new Descriptor(assigned.IName);
            unit.X = PhysicalUnit.Current;
            return true;
        }
        return false;
    }

    private static bool SwapDatumY(ref Sample<IDescriptor,IDescriptor> datum, ref Sample<PhysicalUnit,PhysicalUnit> unit, SmuDescriptor assigned, SmuDescriptor released) {
        if (datum.Y.Name == released.VName) {
            datum.Y = new Descriptor(assigned.VName);
            unit.Y = PhysicalUnit.Voltage;
            return true;
        }
        if (datum.Y.Name == released.IName) {
            datum.Y = new Descriptor(assigned.IName);
            unit.Y = PhysicalUnit.Current;
            return true;
        }
        return false;
    }

    private static bool EmptyDatumX(ref Sample<IDescriptor,IDescriptor> datum, ref Sample<PhysicalUnit,PhysicalUnit> unit, SmuDescriptor released) {
        // Either of released's names blanks the axis to EmptyDatum with no physical unit.
        if (datum.X.Name == released.VName) {
            datum.X = ScopeSetting<double,double>.EmptyDatum;
            unit.X = PhysicalUnit.None;
            return true;
        }
        if (datum.X.Name == released.IName) {
            datum.X = ScopeSetting<double,double>.EmptyDatum;
            unit.X = PhysicalUnit.None;
            return true;
        }
        return false;
    }

    private static bool EmptyDatumY(ref Sample<IDescriptor,IDescriptor> datum, ref Sample<PhysicalUnit,PhysicalUnit> unit, SmuDescriptor released) {
        if (datum.Y.Name == released.VName) {
            datum.Y = ScopeSetting<double,double>.EmptyDatum;
            unit.Y = PhysicalUnit.None;
            return true;
        }
        if (datum.Y.Name == released.IName) {
            datum.Y = ScopeSetting<double,double>.EmptyDatum;
            unit.Y = PhysicalUnit.None;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Always reports a change, so the caller writes both axes back.
    /// </summary>
    private static bool AssignDatum(ref Sample<IDescriptor,IDescriptor> datum, ref Sample<PhysicalUnit,PhysicalUnit> unit, SmuDescriptor assigned) {
        datum.X = new Descriptor(assigned.VName);
        unit.X = PhysicalUnit.Voltage;
        datum.Y = new Descriptor(assigned.IName);
        unit.Y = PhysicalUnit.Current;
        return true;
    }
}

}
