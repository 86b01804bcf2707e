using System;

using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    /// <summary>
    /// Reads and writes the image of the direct sampling traits as one element, in base64.
    /// </summary>
    public static class DirectSamplingXferring
    {
        /// <summary>
        /// The element is optional on read: when it is absent the traits keep their value.
        /// </summary>
        public static void Read(XferArgs<ISetReader, IvTracerSettingXferEntry.DirectSamplingEntry> xfer, ref byte[] traits)
        {
            IElementReader<string> element = null;

            xfer.IO.Get(xfer.Entry.ToString(), ref element);

            if (element != null)
            {
                traits = Convert.FromBase64String(element.Read(new StringParser()));
            }
        }

        public static void Write(XferArgs<ISetWriter, IvTracerSettingXferEntry.DirectSamplingEntry> xfer, byte[] traits)
        {
            IElementWriter<string> element = null;

            xfer.IO.Get(xfer.Entry.ToString(), ref element);

            element.Write(new StringTextizer(), Convert.ToBase64String(Typesafe.ThrowForNull(traits)));
        }
    }
}
