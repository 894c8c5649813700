// Stand-in for UnityEngine's coroutine types: Coroutine, WaitForSeconds, CustomYieldInstruction, WaitWhile.
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed class WaitForSeconds
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    /// <summary>
    /// Unity's CustomYieldInstruction also implements IEnumerator, and its MoveNext returns
    /// keepWaiting. This stub only declares keepWaiting, so it cannot be stepped as an enumerator
    /// and is only polled by Coroutine.IsReady.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }

        public override bool keepWaiting => _predicate();
    }

    // A running routine; the engine loop resumes it once per frame when what it yielded is over.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal bool _done;
        private object _waitingOn;
        private double _resumeTime;
        private int _yieldFrame;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            EngineLoop.Coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop() => _done = true;

        internal bool IsReady()
        {
            if (_done || Time._frameCount == _yieldFrame) return false;
            switch (_waitingOn)
            {
                case null: return true;
                case WaitForSeconds _: return Time._time + 1e-6 >= _resumeTime;
                case Coroutine inner: return inner._done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                default: return true;
            }
        }

        internal void Advance()
        {
            bool more;
            try
            {
                more = _routine.MoveNext();
            }
            catch (Exception e)
            {
                EngineLoop.Report(e);
                more = false;
            }
            if (!more)
            {
                Stop();
                return;
            }
            _yieldFrame = Time._frameCount;
            object yielded = _routine.Current;
            switch (yielded)
            {
                case WaitForSeconds wait:
                    _resumeTime = Time._time + wait._seconds;
                    break;
                case IEnumerator nested:
                    yielded = Start(_owner, nested);
                    break;
            }
            _waitingOn = yielded;
        }
    }
}
