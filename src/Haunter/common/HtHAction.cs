/*
 * Base for game actions: exposes the actor as an HtHActor, and its Check, Start, Stop and Act
 * hooks do nothing unless overridden.
 */
using SFB.actions;

namespace Haunter.common
{
	public class HtHAction : SFB.actions.AbstractAction
	{
		public HtHActor Actor
		{
			// The "as" cast yields null, not an exception, when the stored actor is not an
			// HtHActor.
			get { return getActor() as HtHActor; }
			set { _actor = value; }
		}

		public HtHAction() {}
		
		public override void Check(int state) {}
		public override void Start() {}
		public override void Stop() {}
		public override void Act() {}
	}
}
