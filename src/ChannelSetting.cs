/*
 * Base for settings bound to a unit of type T, set at construction or by Assign. Assign stores the
 * unit under sync, checked by Typesafe.ThrowForNull, and then passes it to the subclass's
 * ConformToUnit.
 */
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
   public abstract class ChannelSetting<T> : InstrumentalSetting
   {
      protected T unit;

      protected T Unit { get { return unit; } }

      public void Assign( T unit ) { lock( sync ) ConformToUnit( this.unit = Typesafe.ThrowForNull( unit ) ); }
      protected static T GetUnit( ChannelSetting<T> x ) { return x.Unit; }
      protected abstract void ConformToUnit( T unit );
      protected ChannelSetting( ISetupContext context, T unit ) : base( context ) { this.unit = Typesafe.ThrowForNull( unit ); }
      protected ChannelSetting( ChannelSetting<T> x ) : base( x ) { unit = x.unit; }
   }
}
