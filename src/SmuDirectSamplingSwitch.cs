/*
 * Switches a channel between a real sampler and a do-nothing NullSmuDirectSampler. Setting Enabled
 * updates both the active and the pending sampler. Suspend drops to the null sampler while keeping
 * the pending one, and Resume restores it. Clone copies the references, so clones share the same
 * sampler objects.
 */
using System;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.TracerTest.LormeTix {

	public sealed class SmuDirectSamplingSwitch : ICloneable {

		private readonly ISmuDirectSampler nop;
		private readonly ISmuDirectSampler op;

		private ISmuDirectSampler sampler;
		private ISmuDirectSampler pending;

		/// <summary>
		/// Here op is the null sampler itself. Setting Enabled to true therefore still selects nop,
		/// and Enabled then reads false.
		/// </summary>
		public SmuDirectSamplingSwitch() {
			this.nop = new NullSmuDirectSampler();
			this.op = nop;

			this.sampler = nop;
			this.pending = nop;
		}

		public SmuDirectSamplingSwitch(ISmuDirectSampler op) {
			this.nop = new NullSmuDirectSampler();
			this.op = Typesafe.ThrowForNull(op);

			this.sampler = nop;
			this.pending = nop;
		}

		private SmuDirectSamplingSwitch(SmuDirectSamplingSwitch x) {
			this.nop = x.nop;
			this.op = x.op;

			this.sampler = x.sampler;
			this.pending = x.pending;
		}

		public bool Operable {
			get { return op.Operable; }
		}

		public bool Enabled {
			get { return !Object.ReferenceEquals(sampler, nop); }
			set { sampler = pending = value ? op : nop; }
		}

		public ISmuDirectSampler Sampler {
			get { return sampler; }
		}

		public object Clone() {
			return new SmuDirectSamplingSwitch(this);
		}

		public void Assign(Smu unit) {
			op.Assign(unit);
		}

		public void Suspend() {
			sampler = nop;
		}

		public void Resume() {
			sampler = pending;
		}

	}

}
