/*
 * Abstract base for setups that turn instrument settings into command caches. Subclasses append
 * their commands in CollectSetting, and the base class writes all of them to the control unit
 * (SetUp through ApplySetting), hands all of them out (Collect), or hands out only the uncached
 * ones (CollectUpdates). SetUp, Collect and CollectUpdates each lock on the setup context. Static
 * helpers resolve and secure SMUs, round and clip values, and map sweep ranges.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods
{
    namespace TracerTest
	{
		namespace LormeTix
		{
			public abstract class InstrumentalSetting : Setup, IInstrumentalSetting
			{
				//----------------
				// Constructors
				//================
				protected InstrumentalSetting(ISetupContext context) : base(context)
				{
					// The context itself is the lock object, so all settings built on one context
					// serialize against each other.
					sync=context;
					cuio=context.Cuio;
				}
				protected InstrumentalSetting(InstrumentalSetting x) : base(x)
				{
					// A copy shares the source's lock and control-unit IO, so originals and copies
					// stay serialized together.
					sync=x.sync;
					cuio=x.cuio;
				}
				//----------------
				// Setup methods
				//================
				public override void Preset(ISetupContext context)
				{
					// Preset is refused because sync and cuio are readonly and were taken from the
					// construction-time context, so they could not follow a new one.
					throw new NotSupportedException("Changing reference to ISetupContext is not supported for InstrumentalSetting.");
				}
				public override void SetUp()
				{
					lock (sync)
					{
						this.ApplySetting();
					}
				}
				//-------------------------
				// IInstrumentalSetting
				// implementations
				//=========================
				public int Collect(List<ICommandCache> commands)
				{
					int offset;
					int count;
					lock (sync)
					{
						// The list may already hold entries, so only the appended ones are
						// counted: 3 before and 5 after returns 2.
						offset=commands.Count;
						CollectSetting(Typesafe.ThrowForNull(commands));
						count=commands.Count-offset;
					}
					return count;
				}
				public int CollectUpdates(List<ICommandCache> updates)
				{
					int count;
					lock (sync)
					{
						// Unlike Collect, commands go to a scratch list and only those whose
						// Cached is false reach updates, so the return counts only those.
						int offset=Typesafe.ThrowForNull(updates).Count;
						List<ICommandCache> commands=new List<ICommandCache>();
						this.CollectSetting(commands);
						for (int i=0; i<commands.Count; i++)
						{
							ICommandCache command=commands[i];
							if (!command.Cached)
							{
								updates.Add(command);
							}
						}
						count=updates.Count-offset;
					}
					return count;
				}
				//-------------------------
				// protected abstract methods
				//-------------------------
				protected abstract void CollectSetting(List<ICommandCache> commands);
				//===============================
				// factory methods
				//=	==============================
				internal static IDescriptor CreateDescriptor(string name)
				{
					return new Descriptor(name);
				}
				internal static IDescriptorSet CreateDescriptorSet(params string[] names)
				{
					DescriptorSet set=new DescriptorSet();
					for (int i=0; i<names.Length; i++)
					{
						set.Add(new Descriptor(names[i]));
					}
					return set;
				}
				internal static IQualifiedDouble CreateInvalidQualifiedDouble()
				{
					return FullScaleQualifiedDouble.Create(double.NaN, false);
				}
				//-------------------------
				// protected virtual methods
				//-------------------------
				protected virtual void ApplySetting()
				{
					// Each command's Cache() result is written in collection order through
					// Context.Cuio, not the cuio field; a Cuio that is not an ICommandWriter fails
					// the cast with InvalidCastException.
					List<ICommandCache> commands=new List<ICommandCache>();
					CollectSetting(commands);
					IControlUnitIO controlUnitIO=this.Context.Cuio;
					for (int i=0; i<commands.Count; i++)
					{
						((ICommandWriter)controlUnitIO).Write(commands[i].Cache());
					}
				}
				//-------------------------
				// protected methods
				//-------------------------
				protected SmuDescriptor ResolveSmu(IDescriptor value)
				{
					// Linear search by name returns a clone of the first match; with no match it
					// throws ArgumentException naming the missing unit.
					string name=Typesafe.ThrowForNull(value).Name;
					SmuDescriptorSet units=this.Context.Configuration.Map.GetSmuDescriptors();
					for (int i=0, n=units.Count; i<n; i++)
					{
						SmuDescriptor unit=units[i];
						if (unit.Name==name)
						{
							return Typesafe.Clone(unit);
						}
					}
					throw new ArgumentException(new StringBuilder(name).Append(" is not found.").ToString());
				}
				protected static Smu SecureSmu(ISetupContext context, ISmuDescriptor unit)
				{
					try
					{
						// Null arguments throw before the lookup and are not caught; only the
						// map's ArgumentOutOfRangeException falls back to a new Smu built from the
						// unit's qualifier.
						return Typesafe.ThrowForNull(context).Configuration.Map[Typesafe.ThrowForNull(unit)];
					}
					catch (ArgumentOutOfRangeException)
					{
						return Setup.CreateSmu(unit.Qualifier);
					}
				}
				//--------------------
				// Arithmetics
				//--------------------
				protected static QualifiedDouble Qualify(double value, double resolution)
				{
					return new QualifiedDouble(value, int.MaxValue, resolution, new ValidValidityQualifier());
				}
				protected static double Round(double value, double resolution)
				{
					// Same construction as Qualify, but only the resulting Value is kept.
					return new QualifiedDouble(value, int.MaxValue, resolution, new ValidValidityQualifier()).Value;
				}
				protected static double AbsClip(double value, double maximum)
				{
					// The band is symmetric about zero whatever the sign of maximum: value 7 with
					// maximum -5 gives 5, and -9 gives -5.
					maximum=Math.Abs(maximum);
					return Clip(value, -maximum, maximum);
				}
				protected static double Clip(double value, double minimum, double maximum)
				{
					// Min is applied last, so an inverted range yields maximum: Clip(3, 5, 2)
					// gives Max 5, then Min 2.
					return Math.Min(Math.Max(value, minimum), maximum);
				}
				protected static int AbsClip(int value, int maximum)
				{
					// A maximum of int.MinValue makes Math.Abs throw OverflowException.
					maximum=Math.Abs(maximum);
					return Clip(value, -maximum, maximum);
				}
				protected static int Clip(int value, int minimum, int maximum)
				{
					return Math.Min(Math.Max(value, minimum), maximum);
				}
				protected static double AbsMin(double a, double b)
				{
					// The sign of the winner is kept and a tie returns b: AbsMin(-2, 3) gives -2.
					return Math.Abs(a)<Math.Abs(b) ? a : b;
				}
				protected static double AbsMax(double a, double b)
				{
					return Math.Abs(a)>Math.Abs(b) ? a : b;
				}
				protected static IQualifiedDouble AbsMin(IQualifiedDouble a, IQualifiedDouble b)
				{
					// Magnitudes of Value are compared, and the winning object itself is returned,
					// with a tie going to b.
					return Math.Abs(a.Value)<Math.Abs(b.Value) ? a : b;
				}
				protected static IQualifiedDouble AbsMax(IQualifiedDouble a, IQualifiedDouble b)
				{
					return Math.Abs(a.Value)>Math.Abs(b.Value) ? a : b;
				}
				//-----------------------
				// mapping
				//-----------------------
				protected static void Map(double absMax, ref double dstMin, ref double dstMax)
				{
					DirectionalSegmentMapping.Map(absMax, ref dstMin, ref dstMax);
				}
				protected static void Map(double srcMin, double srcMax, ref double dstMin, ref double dstMax)
				{
					DirectionalSegmentMapping.Map(srcMin, srcMax, ref dstMin, ref dstMax);
				}
				protected static double GetLinearStep(double start, double stop, int nos)
				{
					// Step between nos evenly spaced points including both ends: 0 to 1 with 5
					// points gives 0.25. Zero or one point gives 0 instead of dividing by zero or
					// a negative count.
					return nos<=1 ? 0.0 : (stop-start)/(nos-1);
				}
				//--------------
				// fallback
				//--------------
				protected static void Fallback(object sender, EventArgs args)
				{
				}
				//-------------------------
				// protected fields
				//-------------------------
				protected readonly object sync;
				/// <summary>
				/// Set once at construction; ApplySetting reads Context.Cuio instead of this field.
				/// </summary>
				protected readonly IControlUnitIO cuio;
			}
		}
	}
}
