/*
 * Provides a spot common setting for staircase measurement. It adds nothing to the command list,
 * always reports its setting as not still, and passes the context to the base unchanged.
 */
namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix
{
    using System.Collections.Generic;

    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

    public class SmuStaircaseSpotCommonSetting : SmuSpotCommonSetting
    {
        public SmuStaircaseSpotCommonSetting(ISetupContext context) :
            base(context)
        {
        }
        
        protected override bool TestSettingStillness()
        {
            return false;
        }

        protected override void CollectSetting(List<ICommandCache> commands)
        {
        }
    }
}
