/*
 * Setup profile for the I/V trace test. The public constructor ties it to a new
 * IvTracerTestProfile. Clone copies it through the protected copy constructor, which leaves all
 * copying to the base class.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using Agilent.B1500.Library;
    using AG = Agilent.B1500.Library.ServiceInterface;

    // 5FDD9B3C-A38A-4C7A-9420-1837420734E5
    [Guid("5FDD9B3C-A38A-4C7A-9420-1837420734E5")]
    [XmlRoot("IvTracerTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.TracerTest.LormeTix")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(AG.PrivateProfile), ModificationControl = false)]
    public class IvTracerTestSetupProfile : TracerTestSetupProfile
    {
        /// <summary>
        /// <see cref="IvTracerTestSetupProfile"/> 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public IvTracerTestSetupProfile() : base(new IvTracerTestProfile())
        {
        }

        protected IvTracerTestSetupProfile(IvTracerTestSetupProfile x) : base(x)
        {
        }

        public override object Clone()
        {
            // Builds a new instance on each call, unlike the provider's Clone, which returns
            // itself.
            return new IvTracerTestSetupProfile(this);
        }
    }
}
