/*
 * Index arithmetic for interlaced sample retrieval, derived from a RetrievalSetting's gain, offset
 * and alignment.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
   public static class Interlace
   {
      #region mapping helpers

      public static int PredicateCompleteAlignment( RetrievalSetting retrieval )
      {
         var gain = retrieval.SampleIndexGain;
         var alignment = retrieval.SampleAlignment;
         // Example: gain 2 and alignment 3 give 3 + 1 * 2 = 5.
         return alignment + ( gain - 1 ) * ( alignment - 1 );
      }
      public static int PredicateDirectionalOffset( bool forward, RetrievalSetting retrieval )
      {
         var offset = retrieval.SampleIndexOffset;
         var gain = retrieval.SampleIndexGain;
         // Backward mirrors the offset within gain: gain 3 with offset 1 gives 2, and offset 0
         // gives 3 % 3 = 0.
         return forward ? offset : ( gain - offset ) % gain;
      }

      /// <summary>
      /// Example: offset 1, gain 3, index 2 gives 7; the four-argument form adds alignment on top.
      /// </summary>
      public static int Index( int offset, int gain, int index ) { return offset + gain * index; }
      public static int Index( int alignment, int offset, int gain, int index ) { return alignment + offset + gain * index; }

      #endregion
   }
}
