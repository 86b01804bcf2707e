/*
 * Wraps a command of type T as a working buffer plus an optional cached clone, so callers can tell
 * whether the buffer changed since it was last cached. Cache stores and returns a fresh clone,
 * Cached stays true only while that clone equals the buffer, and ClearCache drops it so the next
 * check reports false.
 */
using System;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
   public partial class Command<T> : ICommandCache, ICloneable
      where T : class, ICommand, new()
   {
      private T buffer;
      private T cache;

      #region properties

      public bool Cached { get { return TestCacheValidity(); } }

      public T Buffer { get { return buffer; } }

      #endregion

      #region comparison

      /// <summary>
      /// The cache is valid while it holds a copy equal to the buffer.
      /// </summary>
      private bool TestCacheValidity() { return cache != null && cache.Equals( buffer ); }

      public bool BufferEquals( Command<T> x ) { return x != null && buffer.Equals( x.buffer ); }

      #endregion

      #region ICloneable implementation

      object ICloneable.Clone() { return new Command<T>( this ); }

      #endregion

      #region ICommandCache implementation

      ICommand ICommandCache.Cache() { return cache = Typesafe.Clone( buffer ); }
      public T Cache() { return cache = Typesafe.Clone( buffer ); }
      public Command<T> ClearCache() { cache = null; return this; }

      #endregion

      #region constructors

      public Command() : this( new T() ) { }
      public Command( T command ) { buffer = Typesafe.ThrowForNull( command ); cache = null; }
      /// <summary>
      /// The copy clones the buffer and starts uncached, so it reports Cached false until its own
      /// Cache call.
      /// </summary>
      public Command( Command<T> x ) { buffer = Typesafe.Clone( x.buffer ); cache = null; }

      #endregion

   }
}
