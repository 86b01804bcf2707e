/*
 * Small generic helpers that check arguments for null or bindability, clone, parse enum names and
 * list them; the checks return their input so they can wrap an expression inline.
 */
using System;
using System.Collections.Generic;

using Agilent.B1500.Library;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
  static class Typesafe
  {
    public static T Cast<T>(T x)
    {
      return x;
    }

    public static T ThrowForNull<T>(this T x)
    {
      if (x == null) throw new ArgumentNullException();

      return x;
    }

    /// <summary>
    /// For a value type T the null test never fires, so only reference-typed coordinates are really
    /// checked.
    /// </summary>
    public static ServiceInterface.Sample<T, T> ThrowForNull<T>(this ServiceInterface.Sample<T, T> p)
    {
      ThrowForNull(p.X);
      ThrowForNull(p.Y);

      return p;
    }

    public static T ThrowForNotBindable<T>(T x)
      where T : ModuleBinding
    {
      // A null binding raises ArgumentNullException before IsBindable is read.
      if (!ThrowForNull(x).IsBindable)
        throw new ArgumentException();

      return x;
    }

    public static T Clone<T>(this T x)
      where T : ICloneable
    {
      return (T)x.Clone();
    }

    public static void ParseAsCaseInsensitiveEnum<T>(this string value, ref T x)
    {
      x = (T)Enum.Parse(typeof(T), value, true);
    }

    public static void ParseAsCaseSensitiveEnum<T>(string value, ref T x)
    {
      x = (T)Enum.Parse(typeof(T), value, false);
    }

    /// <summary>
    /// Only T is used, not x; a member named Foo yields the descriptor FOO.
    /// </summary>
    public static DescriptorSet EnumerateEnumInUppercase<T>(this T x)
    {
      T[] values = (T[])Enum.GetValues(typeof(T));

      var set = new DescriptorSet();
      for (int i = 0; i < values.Length; i++)
        set.Add(new Descriptor(values[i].ToString().ToUpper()));

      return set;
    }

    public static bool Indexable<T>(int index, IList<T> list)
    {
      // A null list gives false; a three-item list accepts indexes 0 to 2 and rejects 3 and -1.
      return list != null && index < list.Count && !(index < 0);
    }
  }
}
