/*
 * Holds one SMU channel's settings and keeps them consistent with the other channels. The settings
 * are its unit descriptor, output mode, output function, data names and options. The explicit
 * ISmuChannelAssignment setters lock on sync, change the field and then report the old value to
 * the surrogate. SmuChannelAssignmentSurrogate uses those reports to shift units, data names or
 * functions on sibling channels in its shared list, and forwards each change to a configuration
 * surrogate. It changes siblings through the public properties, which neither lock nor notify, so
 * a change does not echo back into the surrogate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// SMU設定情報です。
    /// </summary>
    public class SmuChannelAssignment : InstrumentalSetting, ISmuChannelAssignment
    {
        //[inherited] sync

        private ISmuChannelAssignmentSurrogate surrogate;

        private SmuDescriptor unit;
        private SmuOutputMode mode;
        private SmuOutputFunction function;

        private ChannelUnitOption unitOption;

        //[description] constructor/initializer
        public SmuChannelAssignment(ISetupContext context)
                : this(context
                      , new NullSmuChannelAssignmentSurrogate(), SmuDescriptor.CreateVirtual())
        { }

        public SmuChannelAssignment(ISetupContext context
                  , ISmuChannelAssignmentSurrogate surrogate)
                : this(context
                      , surrogate, SmuDescriptor.CreateVirtual())
        { }

        public SmuChannelAssignment(ISetupContext context
                  , ISmuChannelAssignmentSurrogate surrogate, SmuDescriptor unit)
                : this(context
                      , surrogate, unit, SmuOutputFunction.Const)
        { }

        /// <summary>
        /// Mode starts as Common, or as the unit's first listed mode when Common is not allowed. If
        /// the unit arrives with identical voltage and current names, both are cleared.
        /// </summary>
        public SmuChannelAssignment(ISetupContext context
                  , ISmuChannelAssignmentSurrogate surrogate, SmuDescriptor unit, SmuOutputFunction function)
                : base(context)
        {
            this.surrogate = Typesafe.ThrowForNull(surrogate);

            this.unit = Typesafe.ThrowForNull(unit);
            this.mode = ComplyMode(this.unit, SmuOutputMode.Common);
            this.function = function;

            this.unitOption = new ChannelUnitOption();

            SecureDataNameUniqueness(this.unit);
        }

        //[define] [public:interface:ISmuChannelAssignment.Unit[R/W]@SmuChannelAssignment]
        #region ISmuChannelAssignment.Unit[R/W]@SmuChannelAssignment
        IDescriptor ISmuChannelAssignment.Unit
        {
            get
            {
                lock (sync)
                {
                    return this.unit;
                }
            }
            // The order matters. The unit is stored before ActForUnitSwap runs, because the
            // surrogate reads assigned.Unit to find which sibling holds it. The mode is then
            // brought in line with the new unit and reported separately.
            set
            {
                lock (sync)
                {
                    SmuDescriptor oldUnit = this.unit;
                    this.unit = ResolveSmu(Typesafe.ThrowForNull(value));
                    this.surrogate.ActForUnitSwap(this, oldUnit);

                    SmuOutputMode oldMode = this.mode;
                    this.mode = ComplyMode(this.unit, this.mode);
                    this.surrogate.ActForModeSwap(this, oldMode);
                }
            }
        }
        #endregion

        //[define]
        public SmuDescriptor Unit
        {
            get
            {
                return this.unit;
            }
            // Unlike the interface setter, this does not resolve the unit, re-check the mode or
            // notify the surrogate. The surrogate uses it to hand a unit to a sibling.
            set
            {
                this.unit = Typesafe.ThrowForNull(value);
            }
        }

        //[define] [public:interface:ISmuChannelAssignment.Units[R/O]@SmuChannelAssignment]
        #region ISmuChannelAssignment.Units[R/O]@SmuChannelAssignment
        IDescriptorSet ISmuChannelAssignment.Units
        {
            get
            {
                lock (sync)
                {
                    return base.SmuDscrsInCtxt;
                }
            }
        }
        #endregion

        //[define]
        #region sugar codes for SMU unit data names

        //[define] [public:interface:ISmuChannelAssignment.VName[R/W]@SmuChannelAssignment]
        #region ISmuChannelAssignment.VName[R/W]@SmuChannelAssignment
        string ISmuChannelAssignment.VName
        {
            get
            {
                lock (sync)
                {
                    return this.unit.VName;
                }
            }
            // ShiftVName returns the replaced name, or an empty string when the new name traded
            // places with the current name. The surrogate gives that value to whichever sibling
            // held the new name.
            set
            {
                lock (sync)
                {
                    this.surrogate.ActForVNameSwap(this, ShiftVName(value));
                }
            }
        }
        #endregion

        //[define]
        public string VName
        {
            get
            {
                return this.unit.VName;
            }
            // It skips locking and notification but still trades names when the new value equals
            // IName. SwapDataName relies on it.
            set
            {
                ShiftVName(value);
            }
        }

        //[define] [public:interface:ISmuChannelAssignment.VNames[R/O]@SmuChannelAssignment]
        #region ISmuChannelAssignment.VNames[R/O]@SmuChannelAssignment
        string[] ISmuChannelAssignment.VNames
        {
            // A new array is built on each read, so callers may change it freely.
            get
            {
                return new string[] { "VDS", "VGS", "VSD", "VF", "VR", "VGE", "VCE", "VBE", "VCB", "VEB" };
            }
        }
        #endregion

        //[define] [public:interface:ISmuChannelAssignment.IName[R/W]@SmuChannelAssignment]
        #region ISmuChannelAssignment.IName[R/W]@SmuChannelAssignment
        string ISmuChannelAssignment.IName
        {
            get
            {
                lock (sync)
                {
                    return this.unit.IName;
                }
            }
            set
            {
                lock (sync)
                {
                    this.surrogate.ActForINameSwap(this, ShiftIName(value));
                }
            }
        }
        #endregion

        //[define]
        public string IName
        {
            get
            {
                return this.unit.IName;
            }
            set
            {
                ShiftIName(value);
            }
        }

        //[define] [public:interface:ISmuChannelAssignment.INames[R/O]@SmuChannelAssignment]
        #region ISmuChannelAssignment.INames[R/O]@SmuChannelAssignment
        string[] ISmuChannelAssignment.INames
        {
            get
            {
                return new string[] { "ID", "IG", "IS", "IF", "IR", "IC", "IB", "IE" };
            }
        }
        #endregion
        #endregion

        #region sugar codes for SMU output mode

        //[define] [public:interface:ISmuChannelAssignment.Mode[R/W]@SmuChannelAssignment]
        #region ISmuChannelAssignment.Mode[R/W]@SmuChannelAssignment
        IDescriptor ISmuChannelAssignment.Mode
        {
            get
            {
                lock (sync)
                {
                    return new Descriptor(this.mode.ToString().ToUpper());
                }
            }
            // The incoming descriptor's Name is parsed into the mode field without regard to case.
            // ComplyMode then replaces it when the current unit does not list it, before the old
            // mode is reported.
            set
            {
                lock (sync)
                {
                    SmuOutputMode oldMode = this.mode;
                    Typesafe.ParseAsCaseInsensitiveEnum<SmuOutputMode>(Typesafe.ThrowForNull(value).Name, ref this.mode);

                    this.mode = ComplyMode(this.unit, this.mode);
                    this.surrogate.ActForModeSwap(this, oldMode);
                }
            }
        }
        #endregion

        //[define]
        public SmuOutputMode Mode
        {
            get
            {
                return this.mode;
            }
            // Stores the value without checking it against the unit's output modes and without
            // notifying the surrogate.
            set
            {
                this.mode = value;
            }
        }

        //[define] [public:interface:ISmuChannelAssignment.Modes[R/O]@SmuChannelAssignment]
        #region ISmuChannelAssignment.Modes[R/O]@SmuChannelAssignment
        IDescriptorSet ISmuChannelAssignment.Modes
        {
            // The enum values are listed in uppercase and filtered down to those the unit
            // supports.
            get
            {
                lock (sync)
                {
                    return ComplyMode(this.unit, Typesafe.EnumerateEnumInUppercase<SmuOutputMode>(this.mode));
                }
            }
        }
        #endregion
        #endregion

        #region sugar codes for SMU output function

        //[define] [public:interface:ISmuChannelAssignment.Function[R/W]@SmuChannelAssignment]
        #region ISmuChannelAssignment.Function[R/W]@SmuChannelAssignment
        IDescriptor ISmuChannelAssignment.Function
        {
            get
            {
                lock (sync)
                {
                    return new Descriptor(this.function.ToString().ToUpper());
                }
            }
            // Parsed the same way as Mode, but no per-unit filter applies. The surrogate may move
            // the old function onto a sibling.
            set
            {
                lock (sync)
                {
                    SmuOutputFunction oldFunction = this.function;
                    Typesafe.ParseAsCaseInsensitiveEnum<SmuOutputFunction>(Typesafe.ThrowForNull(value).Name, ref this.function);

                    this.surrogate.ActForFunctionSwap(this, oldFunction);
                }
            }
        }
        #endregion

        //[define]
        public SmuOutputFunction Function
        {
            get
            {
                return this.function;
            }
            // A plain store, used by the surrogate when it hands a displaced function to a
            // sibling.
            set
            {
                this.function = value;
            }
        }

        //[define] [public:interface:ISmuChannelAssignment.Functions[R/O]@SmuChannelAssignment]
        #region ISmuChannelAssignment.Functions[R/O]@SmuChannelAssignment
        IDescriptorSet ISmuChannelAssignment.Functions
        {
            get
            {
                lock (sync)
                {
                    return Typesafe.EnumerateEnumInUppercase<SmuOutputFunction>(this.function);
                }
            }
        }
        #endregion
        #endregion

        //[define] option
        public ChannelUnitOption UnitOption
        {
            get
            {
                return this.unitOption;
            }
        }

        //[define]
        public void NullifySurrogate()
        {
            this.surrogate = new NullSmuChannelAssignmentSurrogate();
        }

        //[define]
        public SmuChannelAssignment ResetDataNames()
        {
            ResetDataNames(this.unit);
            return this;
        }

        //[define]
        public bool DataNameAssigned(string value)
        {
            return DataNameAssigned(this, value);
        }

        //[define]
        public bool DataNameConflicts(SmuChannelAssignment x)
        {
            return (this != Typesafe.ThrowForNull(x)) && (DataNameAssigned(this, x.VName) || DataNameAssigned(this, x.IName));
        }

        //[define] [public:interface:IXferable([I/O]Read)@ChannelAssignment]
        #region IXferable.Read@SmuChannelAssignment
        public void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.ChannelAssignmentEntry> xfer)
        {
            // Fields are read in a fixed order. The unit comes first because the names are written
            // into that descriptor. The mode is taken as stored, with no ComplyMode check, and no
            // surrogate is notified.
            IElementReader<SmuDescriptor> unit = null;
            xfer.IO.Get<SmuDescriptor>(xfer.Entry.Unit.ToString(), out unit);
            this.unit = unit.Read(new SmuDescriptorParser());

            IElementReader<string> vname = null;
            xfer.IO.Get(xfer.Entry.VName.ToString(), out vname);
            this.unit.VName = vname.Read(new StringParser());

            IElementReader<string> iname = null;
            xfer.IO.Get(xfer.Entry.IName.ToString(), out iname);
            this.unit.IName = iname.Read(new StringParser());

            IElementReader<SmuOutputMode> mode = null;
            xfer.IO.Get<SmuOutputMode>(xfer.Entry.Mode.ToString(), out mode);
            this.mode = mode.Read(new EnumParser<SmuOutputMode>());

            IElementReader<SmuOutputFunction> function = null;
            xfer.IO.Get<SmuOutputFunction>(xfer.Entry.Function.ToString(), out function);
            this.function = function.Read(new EnumParser<SmuOutputFunction>());

            ISetReader optionIo = null;
            xfer.IO.Get(xfer.Entry.Options.ToString(), out optionIo);
            // The options entry is optional. If it is absent, the existing unitOption is kept.
            if (null != optionIo)
            {
                this.unitOption = new ChannelUnitOption(
                    Xfer.Argue<ISetReader, TracerSettingXferEntry.ChannelUnitOptionEntry>(optionIo, xfer.Entry.Options));
            }
            
        }
        #endregion

        //[define] [public:interface:IXferable([I/O]Write)@ChannelAssignment]
        #region IXferable.Write@SmuChannelAssignment
        public void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.ChannelAssignmentEntry> xfer)
        {
            // Writes entries in the same order that Read reads them. The options entry is always
            // written.
            IElementWriter<SmuDescriptor> unit = null;
            xfer.IO.Get<SmuDescriptor>(xfer.Entry.Unit.ToString(), out unit);
            unit.Write(new SmuDescriptorTextizer(), this.unit);

            IElementWriter<string> vname = null;
            xfer.IO.Get(xfer.Entry.VName.ToString(), out vname);
            vname.Write(this.unit.VName);

            IElementWriter<string> iname = null;
            xfer.IO.Get(xfer.Entry.IName.ToString(), out iname);
            iname.Write(this.unit.IName);

            IElementWriter<SmuOutputMode> mode = null;
            xfer.IO.Get<SmuOutputMode>(xfer.Entry.Mode.ToString(), out mode);
            mode.Write(new EnumTextizer<SmuOutputMode>(), this.mode);

            IElementWriter<SmuOutputFunction> function = null;
            xfer.IO.Get<SmuOutputFunction>(xfer.Entry.Function.ToString(), out function);
            function.Write(new EnumTextizer<SmuOutputFunction>(), this.function);

            ISetWriter optionIo = null;
            xfer.IO.Get(xfer.Entry.Options.ToString(), out optionIo);
            this.unitOption.Write(Xfer.Argue<ISetWriter, TracerSettingXferEntry.ChannelUnitOptionEntry>(optionIo, xfer.Entry.Options));
        }
        #endregion

        //[define] [public:override:CollectSetting@SmuChannelAssignment]
        #region CollectSetting@SmuChannelAssignment
        protected override void CollectSetting(List<ICommandCache> commands)
        {
        }
        #endregion

        //[define] [private:hide:ShiftName@SmuChannelAssignment]
        #region ShiftName@SmuChannelAssignment
        private string ShiftVName(string value)
        {
            string oldVName = this.unit.VName;
            this.unit.VName = value;

            if (this.unit.IName == this.unit.VName)
            {
                this.unit.IName = oldVName;
                return string.Empty;
            }

            return oldVName;
        }

        private string ShiftIName(string value)
        {
            string oldIName = this.unit.IName;
            this.unit.IName = value;

            // When the new current name equals the voltage name, the two names trade places, as
            // in ShiftVName, and the result is empty.
            if (this.unit.VName == this.unit.IName)
            {
                this.unit.VName = oldIName;
                return string.Empty;
            }

            return oldIName;
        }
        #endregion

        //[define] [private:static:DataNameAssigned@]
        #region DataNameAssigned@SmuChannelAssignment
        private static bool DataNameAssigned(SmuChannelAssignment x, string value)
        {
            return (x.VName == value) || (x.IName == value);
        }
        #endregion

        //[define] [private:static:SecureDataNameUniqueness@SmuChannelAssignment]
        #region SecureDataNameUniqueness@SmuChannelAssignment
        private static void SecureDataNameUniqueness(SmuDescriptor unit)
        {
            if (unit.VName == unit.IName)
            {
                ResetDataNames(unit);
            }
        }

        private static void ResetDataNames(SmuDescriptor unit)
        {
            unit.VName = string.Empty;
            unit.IName = string.Empty;
        }
        #endregion

        //[define] [private:static:ComplyMode@SmuChannelAssignment]
        #region ComplyMode@SmuChannelAssignment
        private static IDescriptorSet ComplyMode(SmuDescriptor unit, DescriptorSet modes)
        {
            IDescriptorSet outputModes = unit.Qualifier.OutputModes;
            DescriptorSet dest = new DescriptorSet();

            for (int i = 0; i < modes.Count - 2; i++)
            {
                IDescriptor item = modes[i];
                if (outputModes.Contains(item)) { dest.Add(item); }
            }

            return dest;
        }

        /// <summary>
        /// Keeps mode when the unit lists its uppercase name, or when the unit lists no modes at
        /// all. Otherwise it falls back to the unit's first listed mode.
        /// </summary>
        private static SmuOutputMode ComplyMode(SmuDescriptor unit, SmuOutputMode mode)
        {
            IDescriptorSet outputModes = unit.Qualifier.OutputModes;
            if (outputModes.Contains(new Descriptor(mode.ToString().ToUpper())) || (outputModes.Count < 1))
            {
                return mode;
            }

            // Any exception from parsing the first listed name is swallowed. The result then keeps
            // the value candidate holds, which starts as Common.
            SmuOutputMode candidate = SmuOutputMode.Common;
            try
            {
                Typesafe.ParseAsCaseInsensitiveEnum<SmuOutputMode>(outputModes[0].Name, ref candidate);
            }
            catch { }

            return candidate;
        }
        #endregion
    }

    //[desc---api:B]
    /// <summary>
    /// SMUチャンネル割り当ての設定情報を更新するためのサロゲートです。
    /// </summary>
    public class SmuChannelAssignmentSurrogate : ISmuChannelAssignmentSurrogate
    {
        /// <summary>
        /// Receives every change that is not undone here, after the sibling channels have been
        /// adjusted.
        /// </summary>
        private ISmuChannelConfigurationSurrogate surrogate;

        /// <summary>
        /// The caller's list is kept. Channels are found in it by reference, and the first match
        /// wins.
        /// </summary>
        private List<SmuChannelAssignment> channels;

        //[desc---E]
        /// <summary>
        /// 初期化コンストラクタです。
        /// </summary>
        /// <param name="surrogate"></param>
        /// <param name="channels"></param>
        public SmuChannelAssignmentSurrogate(ISmuChannelConfigurationSurrogate surrogate
            , List<SmuChannelAssignment> channels)
        {
            this.surrogate = Typesafe.ThrowForNull(surrogate);

            this.channels = Typesafe.ThrowForNull(channels);
        }

        /// <summary>
        /// SMU [AD/DA/MPSMU/HPSMU] の場合、当該SMUを割り当てている別の[ChannelAssignment]の[SmuUnit]予約オブジェクトを開放を試みます。
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="released"></param>
        public void ActForUnitSwap(SmuChannelAssignment assigned, SmuDescriptor released)
        {
            if (Typesafe.ThrowForNull(assigned).Unit.Equals(Typesafe.ThrowForNull(released)))
            {
                //[desc]あまり興味はないが一応、同じユニットが選択されていたらDataNameだけコピー。。
                SyncDataNames(assigned.Unit, released);
                return;
            }

            SwapUnit(assigned, released);
            this.surrogate.ActForUnitSwap(assigned, released);
        }

        /// <summary>
        /// SMU DATA PORTの場合、[ChannelAssignment]の[LogicalName]の[Vx]の入れ替えを試みます。
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="released"></param>
        public void ActForVNameSwap(SmuChannelAssignment assigned, string released)
        {
            // A released name equal to the current VName means nothing changed, so nothing
            // happens.
            if (Typesafe.ThrowForNull(assigned).VName == Typesafe.ThrowForNull(released)) { return; }

            // Only the first other channel that uses the new name in either slot gets the released
            // name. For example, A goes from "VDS" to "VGS" while C holds "VGS": C's name becomes
            // "VDS".
            for (int i = 0; i < this.channels.Count; i++)
            {
                SmuChannelAssignment channel = this.channels[i];
                if ((channel != assigned) && SwapDataName(channel, assigned.VName, released)) { break; }
            }

            this.surrogate.ActForDataNameSwap(assigned.VName, released);
        }

        /// <summary>
        /// SMU DATA PORTの場合、[ChannelAssignment]の[LogicalName]の[Ix]の入れ替えを試みます。
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="released"></param>
        public void ActForINameSwap(SmuChannelAssignment assigned, string released)
        {
            if (Typesafe.ThrowForNull(assigned).IName == Typesafe.ThrowForNull(released)) { return; }

            // Same search as for VName, run against the new current name.
            for (int i = 0; i < this.channels.Count; i++)
            {
                SmuChannelAssignment channel = this.channels[i];
                if ((channel != assigned) && SwapDataName(channel, assigned.IName, released)) { break; }
            }

            this.surrogate.ActForDataNameSwap(assigned.IName, released);
        }

        /// <summary>
        /// SMU DATA PORTの場合、[ChannelAssignment]の[Mode]の変更を試みます。
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="released"></param>
        public void ActForModeSwap(SmuChannelAssignment assigned, SmuOutputMode released)
        {
            // Only a real change reaches the configuration surrogate.
            if (Typesafe.ThrowForNull(assigned).Mode == released) { return; }

            this.surrogate.ActForModeSwap(assigned, released);
        }

        /// <summary>
        /// SMU DATA PORTの場合、[ChannelAssignment]の[Function]の変更を試みます。
        /// </summary>
        /// <param name="assigned"></param>
        /// <param name="released"></param>
        public void ActForFunctionSwap(SmuChannelAssignment assigned, SmuOutputFunction released)
        {
            if (Typesafe.ThrowForNull(assigned).Function == released) { return; }

            // Var1 and Var2 are exclusive here. When another channel already has the new one, that
            // channel takes the old function, and the other overload is notified with both
            // channels. For example, A goes from Const to Var1 while B is Var1, so B becomes
            // Const.
            switch (assigned.Function)
            {
                case SmuOutputFunction.Var1:
                case SmuOutputFunction.Var2:
                    for (int i = 0; i < this.channels.Count; i++)
                    {
                        SmuChannelAssignment channel = this.channels[i];
                        if ((channel != assigned) && (channel.Function == assigned.Function))
                        {
                            channel.Function = released;
                            this.surrogate.ActForFunctionSwap(assigned, channel);
                            return;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Reached for other functions, or when no other channel held the new one.
            this.surrogate.ActForFunctionSwap(assigned, released);
        }
        #region privates
        #region SmuUnit
        /// <summary>
        /// Trace: assigned had names Va and Ia on released, and sibling C has names Vc and Ic on
        /// the same unit. The swap puts Vc and Ic on released and Va and Ia on C's descriptor. The
        /// sync then copies Va and Ia onto assigned.Unit, and C takes released. Each channel keeps
        /// its names while the units trade.
        /// </summary>
        private void SwapUnit(SmuChannelAssignment assigned, SmuDescriptor released)
        {
            for (int i = 0; i < this.channels.Count; i++)
            {
                SmuChannelAssignment channel = this.channels[i];
                if ((channel != assigned) && channel.Unit.Equals(assigned.Unit))
                {
                    SmuDescriptor otherUnit = channel.Unit;

                    //[desc]SMU [channel] と当該SMU、SMU [channel] と[released]の[DataName]入替を行う
                    SwapDataNames(released, otherUnit);
                    SyncDataNames(assigned.Unit, otherUnit);

                    channel.Unit = released;
                    return;
                }
            }

            //[desc]当該[channel]と[released]のDataName入れ替え
            SwapDataNames(released, assigned.Unit);
        }
        #endregion

        #region DataName
        /// <summary>
        /// [channel]で[assigned]と一致しているデータネームを[released]に入れ替えます。
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="assigned"></param>
        /// <param name="released"></param>
        /// <returns></returns>
        private static bool SwapDataName(SmuChannelAssignment channel, string assigned, string released)
        {
            if (channel.VName == assigned) { channel.VName = released; return true; }
            if (channel.IName == assigned) { channel.IName = released; return true; }

            return false;
        }

        /// <summary>
        /// SMU[a]の[VName]と[IName]にそれぞれSMU[b]と同じ値を設定します。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private static void SyncDataNames(SmuDescriptor a, SmuDescriptor b)
        {
            a.VName = b.VName;
            a.IName = b.IName;
        }

        /// <summary>
        /// SMU[a]/[b]の[VName]/[IName]をそれぞれ入れ替えます。
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private static void SwapDataNames(SmuDescriptor a, SmuDescriptor b)
        {
            string vname = a.VName;
            string iname = a.IName;

            a.VName = b.VName;
            a.IName = b.IName;

            b.VName = vname;
            b.IName = iname;
        }
        #endregion
        #endregion
    }
}
