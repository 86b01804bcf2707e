/*
 * Gives SMU channel assignments units from the instrument's SMU map. Assignments whose unit option
 * has a nonnegative order are handled in ascending order. Each takes an SMU of the first model in
 * its preference list that still has a free SMU. A taken SMU leaves the pool, so no two
 * assignments get the same one, and earlier orders pick first.
 */
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.TracerTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {
public class SmuChannelConfigurator {
    private readonly ISetupContext context;
    private readonly SmuChannelConfiguration configuration;

    public SmuChannelConfigurator(ISetupContext context, SmuChannelConfiguration configuration) {
        this.context = Typesafe.ThrowForNull(context);
        this.configuration = Typesafe.ThrowForNull(configuration);
    }

    public void ApplyOption() {
        ApplyConfigurationOption();
    }

    private void ApplyConfigurationOption() {
        SortedList<int,SmuChannelAssignment> assignments = SortOutOption();
        List<SmuDescriptor> smus = GetAvailableSmus();
        for (int i = 0; i < assignments.Count; i++) {
            SmuChannelAssignment assignment = assignments.Values[i];
            ChannelUnitOption option = assignment.UnitOption;
            SmuDescriptor unit = Allocate(smus, option.Models);
            if (unit != null) {
                // Unit is set through ISmuChannelAssignment; when no SMU fits, the assignment
                // keeps its current unit.
                Typesafe.Cast<ISmuChannelAssignment>(assignment).Unit = unit;
            }
        }
    }

    private SortedList<int,SmuChannelAssignment> SortOutOption() {
        SortedList<int,SmuChannelAssignment> assignments = new SortedList<int,SmuChannelAssignment>();
        for (int i = 0; i < configuration.Count; i++) {
            SmuChannelAssignment assignment = configuration[i];
            ChannelUnitOption option = assignment.UnitOption;
            // SortedList keys must be unique, so two assignments with the same order make Add
            // throw; a negative order keeps the assignment out of this allocation.
            if (option.Order >= 0) {
                assignments.Add(option.Order, assignment);
            }
        }
        return assignments;
    }

    private List<SmuDescriptor> GetAvailableSmus() {
        SmuDescriptorSet smus = context.Configuration.Map.GetSmuDescriptors();
        List<SmuDescriptor> list = new List<SmuDescriptor>();
        for (int i = 0; i < smus.Count; i++) {
            list.Add(smus[i]);
        }
        return list;
    }

    private static SmuDescriptor Allocate(List<SmuDescriptor> smus, IList<string> models) {
        for (int i = 0; i < models.Count; i++) {
            string model = models[i];
            // Scans the pool from its end, so among SMUs of one model the last in map order is
            // taken first.
            for (int j = smus.Count; --j >= 0; ) {
                SmuDescriptor smu = smus[j];
                if (smu.Qualifier.Name == model) {
                    smus.RemoveAt(j);
                    return smu;
                }
            }
        }
        return null;
    }
}

}
