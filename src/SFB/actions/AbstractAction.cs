/*
 * Base action: AbstractActor sets its actor when starting it; subclasses override the empty Check,
 * Start, Stop and Act hooks.
 */
namespace SFB.actions
{
	public class AbstractAction
	{
		protected internal AbstractActor _actor;
		
		public int state;
		public bool enabled = true;
		
		public AbstractAction()
		{
		}
		
		public AbstractActor getActor()
		{
			return _actor;
		}
		
		public virtual void Check(int state) {}
		public virtual void Start() {}
		public virtual void Stop() {}
		public virtual void Act() {}
	}
}
