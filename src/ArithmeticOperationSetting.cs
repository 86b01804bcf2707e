/*
 * Keeps six binomial arithmetic operations, each paired with a sampler buffer, and connects them
 * to the tracer's data flow. Setting an operation through the explicit indexer stores a clone,
 * resets its buffer and may raise IdChanged. Collect expands requested operation IDs into their
 * operand names plus NaN generators. Compose turns enabled operations into
 * substitution-then-operator lists, and Predicate rewrites plot ranges and units for operations on
 * an axis. Read and Write move operations to and from set documents; the explicit interface
 * members, GetSamplers, ResetSamplers and Collect lock on the inherited sync object, while the
 * other members read the list without it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
   using ArithmeticsEntry = IvTracerSettingXferEntry.ArithmeticsEntry;
   using ArithmeticBinomialEntry = IvTracerSettingXferEntry.ArithmeticBinomialEntry;

   public class ArithmeticOperationSetting : InstrumentalSetting, IArithmeticChannelSetting, IArithmeticOperationSetting
   {
      #region fields

      /// <summary>
      /// Operation-to-buffer pairs, by position OP1 to OP6; CreateInitialSamplers fixes the length
      /// at six, and the only writes here replace a pair in place through the explicit indexer
      /// setter.
      /// </summary>
      private readonly IList<KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>> samplers;

      #endregion

      #region properties

      /// <summary>
      /// Reads the count under sync; the public Count below returns the same value without locking.
      /// </summary>
      int IArithmeticOperationSetting.Count
      {
         get
         {
            int count;
            lock ( sync ) count = samplers.Count;
            return count;
         }
      }

      #endregion

      #region constructor

      public ArithmeticOperationSetting( ISetupContext context )
         : base( context )
      {
         samplers = CreateInitialSamplers();
         // An empty handler is attached so NotifyIdChange can invoke IdChanged even when nobody
         // has subscribed.
         IdChanged = ( sender, args ) => { return; };
      }

      #endregion

      #region IArithmeticOperationSetting implementation

      public int Count { get { return samplers.Count; } }

      ArithmeticBinomialOperation IArithmeticOperationSetting.this[ int index ]
      {
         get
         {
            ArithmeticBinomialOperation result;
            // Returns a clone, so a caller editing the result does not alter the stored operation.
            lock ( sync ) result = Typesafe.Clone( samplers[index].Key );
            return result;
         }
         set
         {
            // The predecessor is captured before the pair is replaced. The new key is a clone of
            // value, and the pair's buffer becomes the result of Reset() so samples gathered for
            // the old definition are not kept. The change notice is raised while still holding the
            // lock.
            lock ( sync )
            {
               var predecessor = samplers[index].Key;
               samplers[index] = new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>(
                  Typesafe.Clone( Typesafe.ThrowForNull( value ) ),
                  samplers[index].Value.Reset() );
               NotifyIdChange( predecessor, value );
            }
         }
      }
      /// <summary>
      /// Returns the stored instance itself, unlocked and uncloned; edits made through it raise no
      /// IdChanged and reset no buffer.
      /// </summary>
      public ArithmeticBinomialOperation this[ int index ] { get { return samplers[index].Key; } }

      public int CountEnabled()
      {
         var result = 0;
         for ( int count = samplers.Count, index = 0; index < count; ++index )
            if ( samplers[index].Key.Enabled ) ++result;
         return result;
      }
      /// <summary>
      /// Yields Lhs then Rhs for each enabled operation in list order, keeping duplicates: OP1 (Id,
      /// Vd) and OP3 (Id, Ig) enabled give Id, Vd, Id, Ig.
      /// </summary>
      public IList<string> EnumerateOperands()
      {
         var result = new List<string>();
         for ( int count = samplers.Count, index = 0; index < count; ++index )
         {
            var sampler = samplers[index];
            if ( !sampler.Key.Enabled ) continue;
            result.Add( sampler.Key.Lhs );
            result.Add( sampler.Key.Rhs );
         }
         return result;
      }
      /// <summary>
      /// Builds a new list of the enabled pairs with buffers exposed through the interface; the
      /// keys are the stored instances, not clones.
      /// </summary>
      public IList<KeyValuePair<ArithmeticBinomialOperation, IArithmeticSamplerBuffer<double, double>>> GetSamplers()
      {
         lock ( sync )
         {
            var result = new List<KeyValuePair<ArithmeticBinomialOperation, IArithmeticSamplerBuffer<double, double>>>();
            for ( int count = samplers.Count, index = 0; index < count; ++index )
            {
               var sampler = samplers[index];
               if ( !sampler.Key.Enabled ) continue;
               result.Add( new KeyValuePair<ArithmeticBinomialOperation, IArithmeticSamplerBuffer<double, double>>(
                  sampler.Key, sampler.Value ) );
            }
            return result;
         }
      }
      public IList<KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>> ResetSamplers( double delay, double duration )
      {
         lock ( sync )
         {
            var result = new List<KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>>();
            for ( int count = samplers.Count, index = 0; index < count; ++index )
            {
               var sampler = samplers[index];
               // Every buffer is reset with delay and duration, disabled ones included, but only
               // enabled pairs are returned.
               sampler.Value.Reset( delay, duration );
               if ( !sampler.Key.Enabled ) continue;
               result.Add( sampler );
            }
            return result;
         }
      }

      public void Collect( StringCollection data, List<NanDataGenerator> generators )
      {
         Typesafe.ThrowForNull( data );
         Typesafe.ThrowForNull( generators );
         lock ( sync )
         {
            // Walks from OP6 down to OP1 and inserts each generator at the front, so the new
            // generators end up in OP1..OP6 order ahead of any already present. Because an operand
            // name is appended to data before lower indexes are visited, an operand naming an
            // earlier operation's ID is expanded in turn. Example: data {OP2, Vd} with OP2 enabled
            // as Id and Vd becomes {Vd, Id}, with a NaN generator for OP2.
            for ( int index = samplers.Count; 0 < index; )
            {
               var operation = samplers[--index].Key;
               if ( !operation.Enabled || !data.Contains( operation.ID ) ) continue;
               generators.Insert( 0, new NanDataGenerator( new DatumDescriptor( operation.ID ) ) );
               data.Remove( operation.ID );
               if ( !data.Contains( operation.Lhs ) ) data.Add( operation.Lhs );
               if ( !data.Contains( operation.Rhs ) ) data.Add( operation.Rhs );
            }
         }
      }
      public void Compose( IList<KeyValuePair<string, IArithmeticOperand>> operands, IList<IList<IArithmeticOperator>> operators )
      {
         Typesafe.ThrowForNull( operands );
         Typesafe.ThrowForNull( operators );
         // Each operation is handled on its own in list order; disabled or unresolvable ones add
         // nothing, and the rest each append one operator list.
         for ( int count = samplers.Count, index = 0; index < count; ++index )
            Compose( samplers[index].Key, operands, operators );
      }

      /// <summary>
      /// For an enabled operation whose ID names the X axis, the X limits become -1..+1 with Y kept
      /// and unit.X set; the Y axis is handled likewise. Example: range (0,0)-(10,5) with data.X
      /// equal to an enabled ID gives (-1,0)-(+1,5). Returns true only when range or unit differs
      /// from the copies taken on entry.
      /// </summary>
      public bool Predicate( Sample<string, string> data, ref Range<double, double> range, ref Sample<PhysicalUnit, PhysicalUnit> unit )
      {
         var oldRange = new Range<double, double>( range );
         var oldUnit = new Sample<PhysicalUnit, PhysicalUnit>( unit );
         for ( int count = samplers.Count, index = 0; index < count; ++index )
         {
            var operation = samplers[index].Key;
            if ( !operation.Enabled ) continue;
            if ( data.X == operation.ID )
            {
               range = new Range<double, double>(
                  new Sample<double, double>( -1, range.Minimum.Y ), new Sample<double, double>( +1, range.Maximum.Y ) );
               unit.X = operation.Unit;
            }
            if ( data.Y == operation.ID )
            {
               range = new Range<double, double>(
                  new Sample<double, double>( range.Minimum.X, -1 ), new Sample<double, double>( range.Maximum.X, +1 ) );
               unit.Y = operation.Unit;
            }
         }
         return !range.Equals( oldRange ) || !unit.Equals( oldUnit );
      }

      #endregion

      #region reading and writing

      public void Read( XferArgs<ISetReader, ArithmeticsEntry> xfer )
      {
         ICollectionReader setCollection = null;
         xfer.IO.Get( xfer.Entry.ToString(), ref setCollection );
         // With no collection under this entry's name, every operation keeps its current values.
         if ( setCollection == null ) return;
         // Reads at most the smaller of six and the item count, by position; the first missing
         // document stops the loop, leaving the earlier operations updated and the rest unchanged.
         // Values are written onto the stored instances directly, so no IdChanged is raised and no
         // buffer is reset.
         for ( int count = samplers.Count, limit = Math.Min( count, setCollection.ItemCount ), index = 0; index < limit; ++index )
         {
            ISetReader setDocument = null;
            setCollection.Get( index, ref setDocument );
            if ( setDocument == null ) return;
            Read( samplers[index].Key, Xfer.Argue<ISetReader, ArithmeticBinomialEntry>( setDocument, xfer.Entry.Binomial ) );
         }
      }
      public void Write( XferArgs<ISetWriter, ArithmeticsEntry> xfer )
      {
         ICollectionWriter setCollection = null;
         xfer.IO.Get( xfer.Entry.ToString(), ref setCollection );
         // For each of the six operations, a document is requested under the Binomial entry's name
         // and the operation is written into it.
         for ( int index = 0, count = samplers.Count; index < count; ++index )
         {
            ISetWriter setDocument = null;
            setCollection.Get( xfer.Entry.Binomial.ToString(), ref setDocument );
            Write( samplers[index].Key, Xfer.Argue<ISetWriter, ArithmeticBinomialEntry>( setDocument, xfer.Entry.Binomial ) );
         }
      }

      #endregion

      #region InstrumentalSetting overrides

      /// <summary>
      /// Contributes no instrument commands to the list.
      /// </summary>
      protected override void CollectSetting( List<ICommandCache> commands ) { }

      #endregion

      #region IArithmeticChannelSetting events

      public event EventHandler IdChanged;

      #endregion

      #region private members

      /// <summary>
      /// Fires when the ID is unchanged but Enabled flips, or when the ID differs and either side
      /// is enabled. Example: renaming a disabled OP1 while it stays disabled raises nothing;
      /// enabling OP1 under the same ID raises the event.
      /// </summary>
      private void NotifyIdChange( ArithmeticBinomialOperation predecessor, ArithmeticBinomialOperation successor )
      {
         if ( predecessor.ID == successor.ID ) { if ( predecessor.Enabled != successor.Enabled ) IdChanged( this, EventArgs.Empty ); }
         else if ( predecessor.Enabled || successor.Enabled ) IdChanged( this, EventArgs.Empty );
      }

      /// <summary>
      /// The operands Lhs and Rhs and the target ID must all resolve; any null result adds no
      /// operators.
      /// </summary>
      private static void Compose( ArithmeticBinomialOperation operation, IList<KeyValuePair<string, IArithmeticOperand>> operands, IList<IList<IArithmeticOperator>> operators )
      {
         if ( !operation.Enabled ) return;
         var lhs = Find( operands, operation.Lhs );
         if ( lhs == null ) return;
         var rhs = Find( operands, operation.Rhs );
         if ( rhs == null ) return;
         var target = Find( operands, operation.ID );
         if ( target == null ) return;
         Compose( operation.Arithmetic, target, lhs, rhs, operators );
      }
      /// <summary>
      /// The list is value := lhs followed by value op= rhs; for Subtraction this gives lhs - rhs.
      /// An unknown arithmetic returns before operators.Add, so the partial list is dropped.
      /// </summary>
      private static void Compose( ArithmeticBinomialOperation.Arithmetics arithmetic, IArithmeticOperand value, IArithmeticOperand lhs, IArithmeticOperand rhs, IList<IList<IArithmeticOperator>> operators )
      {
         var add = new List<IArithmeticOperator>();
         add.Add( new ArithmeticSubstitution( value, lhs ) );
         switch ( arithmetic )
         {
            case ArithmeticBinomialOperation.Arithmetics.Addition: add.Add( new ArithmeticAddition( value, rhs ) ); break;
            case ArithmeticBinomialOperation.Arithmetics.Subtraction: add.Add( new ArithmeticSubtraction( value, rhs ) ); break;
            case ArithmeticBinomialOperation.Arithmetics.Multiplication: add.Add( new ArithmeticMultiplication( value, rhs ) ); break;
            case ArithmeticBinomialOperation.Arithmetics.Division: add.Add( new ArithmeticDivision( value, rhs ) ); break;
            default: return;
         }
         operators.Add( add );
      }
      /// <summary>
      /// Returns the first operand with a matching key; otherwise it tries a new ArithmeticVariable
      /// for the key and returns null if that constructor throws, which makes the caller skip the
      /// operation.
      /// </summary>
      private static IArithmeticOperand Find( IList<KeyValuePair<string, IArithmeticOperand>> operands, string key )
      {
         for ( int count = operands.Count, index = 0; index < count; ++index )
         {
            var operand = operands[index];
            if ( operand.Key == key ) return operand.Value;
         }
         try { return new ArithmeticVariable( key ); } catch { return null; }
      }

      #endregion

      #region private static utility members

      /// <summary>
      /// Reads the elements in the fixed order ID, Unit, Arithmetic, Lhs, Rhs, Enabled and assigns
      /// each directly onto binomial.
      /// </summary>
      private static void Read( ArithmeticBinomialOperation binomial, XferArgs<ISetReader, ArithmeticBinomialEntry> xfer )
      {
         IElementReader<string> id = null;
         xfer.IO.Get( xfer.Entry.ID.ToString(), ref id );
         binomial.ID = id.Read( new StringParser() );
         IElementReader<string> unit = null;
         xfer.IO.Get( xfer.Entry.Unit.ToString(), ref unit );
         binomial.Unit = PhysicalUnit.Parse( unit.Read( new StringParser() ) );
         IElementReader<ArithmeticBinomialOperation.Arithmetics> arithmetic = null;
         xfer.IO.Get( xfer.Entry.Arithmetic.ToString(), ref arithmetic );
         binomial.Arithmetic = arithmetic.Read( new EnumParser<ArithmeticBinomialOperation.Arithmetics>() );
         IElementReader<string> lhs = null;
         xfer.IO.Get( xfer.Entry.Lhs.ToString(), ref lhs );
         binomial.Lhs = lhs.Read( new StringParser() );
         IElementReader<string> rhs = null;
         xfer.IO.Get( xfer.Entry.Rhs.ToString(), ref rhs );
         binomial.Rhs = rhs.Read( new StringParser() );
         IElementReader<bool> enabled = null;
         xfer.IO.Get( xfer.Entry.Enabled.ToString(), ref enabled );
         binomial.Enabled = enabled.Read( new BoolParser() );
      }
      /// <summary>
      /// Mirrors Read element by element; Unit is written with ToString and read back through
      /// PhysicalUnit.Parse.
      /// </summary>
      private static void Write( ArithmeticBinomialOperation binomial, XferArgs<ISetWriter, ArithmeticBinomialEntry> xfer )
      {
         IElementWriter<string> id = null;
         xfer.IO.Get( xfer.Entry.ID.ToString(), ref id );
         id.Write( new StringTextizer(), binomial.ID );
         IElementWriter<string> unit = null;
         xfer.IO.Get( xfer.Entry.Unit.ToString(), ref unit );
         unit.Write( new StringTextizer(), binomial.Unit.ToString() );
         IElementWriter<ArithmeticBinomialOperation.Arithmetics> arithmetic = null;
         xfer.IO.Get( xfer.Entry.Arithmetic.ToString(), ref arithmetic );
         arithmetic.Write( new EnumTextizer<ArithmeticBinomialOperation.Arithmetics>(), binomial.Arithmetic );
         IElementWriter<string> lhs = null;
         xfer.IO.Get( xfer.Entry.Lhs.ToString(), ref lhs );
         lhs.Write( new StringTextizer(), binomial.Lhs );
         IElementWriter<string> rhs = null;
         xfer.IO.Get( xfer.Entry.Rhs.ToString(), ref rhs );
         rhs.Write( new StringTextizer(), binomial.Rhs );
         IElementWriter<bool> enabled = null;
         xfer.IO.Get( xfer.Entry.Enabled.ToString(), ref enabled );
         enabled.Write( new BoolTextizer(), binomial.Enabled );
      }
      /// <summary>
      /// Creates six operations with IDs OP1 to OP6, each with its own new buffer; the list keeps
      /// this length for the object's lifetime.
      /// </summary>
      private static IList<KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>> CreateInitialSamplers()
      {
         var result = new List<KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>>();
         result.Add( new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>( new ArithmeticBinomialOperation( "OP1" ), new ArithmeticSamplerBuffer() ) );
         result.Add( new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>( new ArithmeticBinomialOperation( "OP2" ), new ArithmeticSamplerBuffer() ) );
         result.Add( new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>( new ArithmeticBinomialOperation( "OP3" ), new ArithmeticSamplerBuffer() ) );
         result.Add( new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>( new ArithmeticBinomialOperation( "OP4" ), new ArithmeticSamplerBuffer() ) );
         result.Add( new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>( new ArithmeticBinomialOperation( "OP5" ), new ArithmeticSamplerBuffer() ) );
         result.Add( new KeyValuePair<ArithmeticBinomialOperation, ArithmeticSamplerBuffer>( new ArithmeticBinomialOperation( "OP6" ), new ArithmeticSamplerBuffer() ) );
         return result;
      }

      #endregion
   }
}
