using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Nsb;
using Nsb.Classes;

namespace Awaiter {
    /// <summary>
    /// A chain of steps run in order; each step may finish later (it calls Done on the chain).
    /// Commit starts the chain. At its end the parent's step is done with this chain's Result, or
    /// a failure raised by Throw is handed to the parent unless a HandleDl handler takes it. A step
    /// that throws a script error fails the chain as "Exception".
    /// </summary>
    public class Await {
        /// <summary>
        /// Shared by all steps of a chain: set by Done(result) and read by the following steps.
        /// </summary>
        public object Result;

        private readonly List<Action> _steps = new List<Action>();
        private readonly List<Action<Await>> _always = new List<Action<Await>>();
        private readonly Dictionary<string, Action<Await>> _handlers = new Dictionary<string, Action<Await>>();
        private Await _parent;
        private int _next;
        private bool _pending;      // the current step waits for Done
        private bool _running;      // the current step's function has not returned yet
        private bool _ended;
        private bool _async;        // AsyncAw: ignores Done, failures and aborts
        private string _failure;

        /// <summary>
        /// A fresh parent that nobody waits on: Done and aborts handed to it go nowhere; a failure is
        /// only logged.
        /// </summary>
        public static Await AsyncAw {
            get {
                Await aw = new Await();
                aw._async = true;
                return aw;
            }
        }

        /// <summary>
        /// For HandleDl: ends the chain and hands its failure on to the parent.
        /// </summary>
        public static void RethrowAw(Await aw) {
            aw.End(aw._failure, false);
        }

        /// <summary>
        /// Stops the chain quietly, and its parents too (their Always handlers still run).
        /// </summary>
        public static void AbortAw(Await aw) {
            if (aw._async)
                return;
            aw.End(null, true);
        }

        /// <summary>
        /// As a step: goes on only when Result equals value, else stops quietly (AbortAw).
        /// </summary>
        public static void RequireResultAw(Await aw, bool value) {
            if ((bool)aw.Result == value)
                aw.Done();
            else
                AbortAw(aw);
        }

        /// <summary>
        /// The handler runs when the named failure is raised on this chain. Unless it rethrows or
        /// aborts, the failure counts as caught: the remaining steps are skipped and the parent's
        /// step is done.
        /// </summary>
        public Await HandleDl(string name, Action<Await> handler) {
            _handlers[name] = handler;
            return this;
        }

        [AlternateSignature]
        public extern Await AddAw(Action<Await, string> fn, string arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, bool> fn, bool arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, StoreParams> fn, StoreParams arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, SendMailData> fn, SendMailData arg1);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Action<PopOpt>> fn, Action<PopOpt> cfg);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, Action<BlobTransfer>> fn, Action<BlobTransfer> cfg);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string> fn, string arg1, string arg2);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, object, Action<BlobTransfer>> fn, object data, Action<BlobTransfer> cfg);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, string> fn, string arg1, string arg2, string arg3);
        [AlternateSignature]
        public extern Await AddAw(Action<Await, string, string, object> fn, string arg1, string arg2, object arg3);

        /// <summary>
        /// Adds a step that calls fn(this, args...) and waits until it calls this.Done().
        /// </summary>
        public Await AddAw(Action<Await> fn) {
            object[] args = (object[])Script.Literal("Array.prototype.slice.call(arguments, 1)");
            _steps.Add(delegate {
                Script.Literal("{0}.apply(null, [{1}].concat({2}))", fn, this, args);
            });
            return this;
        }

        /// <summary>
        /// Adds a step that calls fn(this) and waits until it calls this.Done().
        /// </summary>
        public Await AddDl(Action<Await> fn) {
            _steps.Add(delegate { fn(this); });
            return this;
        }

        /// <summary>
        /// Adds a step that calls fn(this) and goes on.
        /// </summary>
        public Await AddDx(Action<Await> fn) {
            _steps.Add(delegate {
                fn(this);
                Done();
            });
            return this;
        }

        [AlternateSignature]
        public extern Await AddFn(Action<bool> fn, bool arg);
        [AlternateSignature]
        public extern Await AddFn(Action<string> fn, string arg);

        /// <summary>
        /// Adds a step that calls fn(args...) and goes on.
        /// </summary>
        public Await AddFn(Action fn) {
            object[] args = (object[])Script.Literal("Array.prototype.slice.call(arguments, 1)");
            _steps.Add(delegate {
                Script.Literal("{0}.apply(null, {1})", fn, args);
                Done();
            });
            return this;
        }

        /// <summary>
        /// Adds a step that waits ms milliseconds.
        /// </summary>
        public Await Sleep(int ms) {
            _steps.Add(delegate {
                DomElement.Defer(delegate { Done(); }, ms);
            });
            return this;
        }

        /// <summary>
        /// fn(this) runs once when the chain ends, whether it finished, failed or was aborted.
        /// </summary>
        public Await Always(Action<Await> fn) {
            _always.Add(fn);
            return this;
        }

        /// <summary>
        /// Starts the chain; at its end awp's step is done with Result (or gets the failure).
        /// </summary>
        public void Commit(Await awp = null) {
            _parent = awp;
            Next();
        }

        [AlternateSignature]
        public extern void Done();

        /// <summary>
        /// Ends the current step (now or later) and, when a result is given, sets Result.
        /// </summary>
        public void Done(object result) {
            if (_async || _ended || !_pending)
                return;
            if ((bool)Script.Literal("{0} !== undefined", result))
                Result = result;
            _pending = false;
            if (!_running)
                Next();
        }

        /// <summary>
        /// Raises the named failure (e.g. "Ajax Load Error") on this chain: its HandleDl handler for
        /// that name runs, else the failure is handed to the parent.
        /// </summary>
        public void Throw(string name) {
            if (_async) {
                Inform.Warn("Failure not handled: " + name);
                return;
            }
            if (_ended)
                return;
            _failure = name;
            Action<Await> handler = _handlers[name];
            if (handler == null) {
                End(name, false);
                return;
            }
            handler(this);
            if (!_ended)
                End(null, false);
        }

        /// <summary>
        /// Runs steps while they finish synchronously; returns when one waits for Done.
        /// </summary>
        private void Next() {
            while (!_ended) {
                if (_next >= _steps.Count) {
                    End(null, false);
                    return;
                }
                Action step = _steps[_next++];
                _pending = true;
                _running = true;
                try {
                    step();
                }
                catch (Exception ex) {
                    Script.Literal("console.error({0})", ex);
                    _running = false;
                    Throw("Exception");
                    return;
                }
                _running = false;
                if (_pending)
                    return;
            }
        }

        /// <summary>
        /// Ends the chain once: runs the Always handlers, then tells the parent (done, failure or
        /// abort).
        /// </summary>
        private void End(string failure, bool abort) {
            if (_ended)
                return;
            _ended = true;
            _pending = false;
            foreach (Action<Await> fn in _always)
                fn(this);
            if (abort) {
                if (_parent != null)
                    AbortAw(_parent);
            }
            else if (failure != null) {
                if (_parent != null)
                    _parent.Throw(failure);
                else
                    Inform.Warn("Failure not handled: " + failure);
            }
            else if (_parent != null)
                _parent.Done(Result);
        }
    }
}
