/*
 * Keeps a current state name and moves it between named states, running the entered state's
 * onEnter callback and any matching transition callback on each change. Conditional actions choose
 * the next state from the current one through an ordered table. States, transitions and actions
 * come from serialized arrays, read through dictionaries built on first use, so later array edits
 * are not seen. Awake gives an empty current state the first listed state without running its
 * onEnter.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ixviro.V1_1
{
	/// <summary>
	/// Event states. States can be executed with one another via transitions
	/// </summary>
    public class EventStates : MonoBehaviour
    {
        [System.Serializable]
        public class State
        {
            public string state;
            public EventCallback onEnter = null;
        }

        [System.Serializable]
        public class Transition
        {
            public string fromState;
            public string toState;
            public EventCallback callback = null;

            public override string ToString()
            {
                return fromState + "->" + toState;
            }
        }


        [System.Serializable]
        public class ConditionAndNextState
        {
            public string currentState;
            public string nextState;
        }

        [System.Serializable]
        public class ConditionalAction
        {
            public string name;
            public ConditionAndNextState[] conditions;
        }

        public State[] states;
        public Transition[] transitions;
        public ConditionalAction[] conditionalActions;

        // A State is used for looking up transition names. a default state name can also be set here
        public string currentState;

        public bool debugLog = false;

        private Dictionary<string, State> statesCache;
        private Dictionary<string, Transition> transitionsCache;
        private Dictionary<string, ConditionalAction> conditionalActionsCache;


        [EventDisplayPriority(1)]
        public void DoConditionalAction(string actionName)
        {
            if (conditionalActionsCache == null)
            {
                conditionalActionsCache = new Dictionary<string, ConditionalAction>();
                foreach (ConditionalAction state in conditionalActions)
                {
                    conditionalActionsCache[state.name] = state;
                }
            }

            ConditionalAction conditionalAction;
            if (conditionalActionsCache.TryGetValue(actionName, out conditionalAction))
            {
                // Rows are tried in order and the first whose currentState equals the current
                // state wins, e.g. with rows (idle→run, run→idle) and current "run", the state
                // becomes "idle".
                foreach (ConditionAndNextState conditionAndNextState in conditionalAction.conditions)
                {
                    if (conditionAndNextState.currentState == currentState)
                    {
                        ChangeStateTo(conditionAndNextState.nextState);
                        return;
                    }
                }
            }
            // Reached both for an unknown action name and for a known action with no row matching
            // the current state.
            Debug.LogError("unknown conditional action!!: " + actionName + " / " + currentState, this);
        }


        [EventDisplayPriority(2)]
        public void ChangeStateTo(string nextState)
        {
            if (debugLog)
            {
                Debug.Log("state changed to: " + nextState);
            }
            ChangeStateToInternal(nextState);
        }

        /// <summary>
        /// Unlike ChangeStateTo, returns the handle from the entered state's or transition's
        /// callback so the caller can wait on it.
        /// </summary>
        [EventDisplayPriority(1)]
        public CoroutineHandle WaitForChangeStateTo(string nextState)
        {
            if (debugLog)
            {
                Debug.Log("state changed to: " + nextState);
            }
            return ChangeStateToInternal(nextState);
        }

        private CoroutineHandle ChangeStateToInternal(string nextState)
        {
            CoroutineHandle returnValue = null;
            // Changing to the state already current does nothing and returns null, so no callbacks
            // fire.
            if (nextState != currentState)
            {
                string fromState = currentState;
                // currentState is updated before any callback runs, so callbacks already see the
                // new state.
                currentState = nextState;

                // lazy init our dictionaries for quick look up
                if (statesCache == null)
                {
                    statesCache = new Dictionary<string, State>();
                    foreach (State state in states)
                    {
                        statesCache[state.state] = state;
                    }
                }

                State nextStateObject;
                if (statesCache.TryGetValue(nextState, out nextStateObject))
                {
                    returnValue = nextStateObject.onEnter.Invoke();
                }

                if (transitionsCache == null)
                {
                    transitionsCache = new Dictionary<string, Transition>();
                    foreach (Transition transition in transitions)
                    {
                        // Keys join both names with an underscore; a transition whose toState is
                        // empty gets the key "from_" and so acts as a fallback for any target
                        // reached from that state.
                        transitionsCache[transition.fromState + "_" + transition.toState] = transition;
                    }
                }
                string transitionLookUpBase = fromState + "_";

                Transition callback;
                // The exact transition is tried first, then the fallback, e.g. leaving "idle" for
                // "run" checks "idle_run" and then "idle_".
                if (transitionsCache.TryGetValue(transitionLookUpBase + nextState, out callback) || transitionsCache.TryGetValue(transitionLookUpBase, out callback))
                {
                    CoroutineHandle result = callback.callback.Invoke();
                    // The onEnter handle takes precedence; the transition's handle is returned
                    // only when onEnter gave none.
                    if (returnValue == null)
                    {
                        returnValue = result;
                    }
                }
            }

            return returnValue;
        }

        void Awake()
        {
            // Only a null or empty name is replaced; with no states listed, currentState stays
            // empty.
            if (currentState == null || currentState == string.Empty)
            {
                if (states.Length > 0)
                {
                    currentState = states[0].state;
                }
            }
        }
    }
}
