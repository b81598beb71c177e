/*
 * Adds the Home, Wizzard and Protocol screens to the base state machine, nesting states and wiring
 * transitions in the two overridden setup hooks.
 */
using Appccelerate.StateMachine.Syntax;
using BelnoNix.Model;

namespace SyncManager.Model
{
	public class StateMaschiene : BaseStateMaschiene
	{
		public enum Event
		{
			OpenHome,
			OpenWizzard,
			Cancel,
			OpenProtocol
		}

		public enum State
		{
			Home,
			Wizzard,
			Protocol
		}

		protected override void FsmLinkStates()
		{
			// Deep history means re-entering Configured resumes the last active substate instead
			// of Home.
			this.Fsm.DefineHierarchyOn(BaseState.Configured)
				.WithHistoryType(Appccelerate.StateMachine.HistoryType.Deep)
				.WithInitialSubState(State.Home)
				.WithSubState(State.Wizzard);
		}

		protected override void FsmSetupTransitions()
		{
			this.Fsm.In(BaseState.NotConfigured)
				.On(Event.OpenHome).Goto(State.Home)
				.On(Event.OpenWizzard).Goto(State.Wizzard);

			this.Fsm.In(State.Wizzard)
				.On(Event.Cancel).Goto(State.Home)
				.On(BaseEvent.Next).Goto(State.Home);

			this.Fsm.In(State.Home)
				.On(Event.OpenProtocol).Goto(State.Protocol);

			// Protocol sits outside the Configured hierarchy; Repeat sends it back to
			// Initializing.
			this.Fsm.In(State.Protocol)
				.On(BaseEvent.Repeat).Goto(BaseState.Initializing)
				.On(Event.Cancel).Goto(State.Home);
		}
	}
}
