/*
 * Identifies the I/V trace test method to the tracer framework. The base class's name, description
 * and icon overrides return a fixed display name, a fixed description and a bitmap read from an
 * embedded resource.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using Agilent.B1500.Library;
    using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;
    using AG = Agilent.B1500.Library.ServiceInterface;

    // 38B99C6D-C7BC-4A08-8989-EC0AAEAA11C9
    [Guid("38B99C6D-C7BC-4A08-8989-EC0AAEAA11C9")]
    [XmlRoot("IvTracerTestProfile", Namespace = "Agilent.B1500.Test.Methods.TracerTest.LormeTix")]
    [FunctionModule(typeof(AG.CodeModule), typeof(AG.DataModule), typeof(AG.PrivateProfile), ModificationControl = false)]
    public class IvTracerTestProfile : TracerTestProfile, ITracerTestProfile
    {
        /// <summary>
        /// Public so that IvTracerTestProvider can match an imported package against it by name. A
        /// package whose name differs from this text is not imported by that provider.
        /// </summary>
        public const string Name = "I/V Trace";

        /// <summary>
        /// <see cref="IvTracerTestProfile"/> 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public IvTracerTestProfile()
        {

        }

        protected override string GetName()
        {
            return Name;
        }

        protected override string GetDescription()
        {
            return "I/V Trace Measurement using SMU(s) ( E5260A, E5270B )";
        }

        protected override System.Drawing.Image GetIcon()
        {
            return CreateIcon();
        }

        private static System.Drawing.Image CreateIcon()
        {
            // Loads the resource IvTracerTestProfile.bmp from this type's assembly, looked up in
            // this type's namespace. A new bitmap is built on every call.
            return new System.Drawing.Bitmap(typeof(IvTracerTestProfile), "IvTracerTestProfile.bmp");
        }
    }
}
