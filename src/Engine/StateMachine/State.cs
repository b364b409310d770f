/*
 * Base for states: each reports to an observer and has empty Enter, Exit, Return, Process and
 * OnMessage hooks to override.
 */
using Engine.Messaging;

namespace Engine.StateMachine {
    public abstract class State : IMessageReceiver {
        protected IMessageReceiver _observer;
        
        public State(IMessageReceiver observer) {
            _observer = observer;
        }

        public IMessageReceiver Observer {
            get { return _observer; }
            set { _observer = value; }
        }

        public virtual void Enter() { }
        public virtual void Exit() { }
        /// <summary>
        /// StateMachine calls Return, not Enter, on a state uncovered by Pop.
        /// </summary>
        public virtual void Return() { }

        public virtual void Process() { }
        public virtual void OnMessage(string message, object data) { }
    }
}
