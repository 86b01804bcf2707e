/*
 * Creates I/V tracer test setups for the framework. A setup is built either fresh on the global
 * setup context or by importing a transport package whose name matches the I/V profile.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

    public class IvTracerTestProvider : TracerTestProvider
    {
        /// <summary>
        /// <see cref="IvTracerTestProvider"/> 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public IvTracerTestProvider() : base(new IvTracerTestProfile())
        {
        }

        /// <summary>
        /// Returns this same instance, so every clone of the provider is the provider itself.
        /// </summary>
        public override object Clone()
        {
            return this;
        }

        public override TracerTestSetup CreateSetup()
        {
            return new IvTracerTestSetup(Setup.GlobalContext);
        }

        public override TracerTestSetup CreateSetup(string name, Agilent.B1500.Transport.TracerTestSetup package)
        {
            // A package of another test method yields null, not an exception. A null package
            // throws before the name is checked.
            if (Typesafe.ThrowForNull(package).Name != IvTracerTestProfile.Name) return null;

            var setup = new IvTracerTestSetup();

            setup.Import(Typesafe.ThrowForNull(name), package);

            return setup;
        }
    }
}
