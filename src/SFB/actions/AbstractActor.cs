using System.Collections.Generic;

namespace SFB.actions
{
	public class AbstractActor
	{
		protected AbstractAction _currentAction;
		protected List<AbstractAction> _actions = new List<AbstractAction>();
		
		public AbstractActor()
		{
		}
		
		// the new action goes on top of the stack and runs until it is popped
		public void PushAction(AbstractAction action)
		{
			if(_currentAction != null) _currentAction.Stop();
			
			_actions.Add(action);
			StartAction(action);
		}
		
		// drops the top action and starts the one below again
		public void PopAction()
		{
			if(_currentAction == null) return;
			
			_currentAction.Stop();
			_actions.RemoveAt(_actions.Count - 1);
			_currentAction = null;
			
			if(_actions.Count > 0) StartAction(_actions[_actions.Count - 1]);
		}
		
		// swaps the top action for another
		public void ReplaceAction(AbstractAction action)
		{
			if(action == _currentAction) return;
			
			if(_currentAction != null)
			{
				_currentAction.Stop();
				_actions.RemoveAt(_actions.Count - 1);
			}
			
			_actions.Add(action);
			StartAction(action);
		}
		
		public virtual void Act()
		{
			if(_currentAction != null) _currentAction.Act();
		}
		
		private void StartAction(AbstractAction action)
		{
			action._actor = this;
			_currentAction = action;
			action.Start();
		}
	}
}
