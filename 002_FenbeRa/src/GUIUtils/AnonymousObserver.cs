/*
 * Adapts a single Action<T> to IObserver<T>. Each value goes to the action, while errors and
 * completion are ignored.
 */
using System;

namespace FenbeRa.GUIUtils
{
    public class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> _onNext;

        public AnonymousObserver(Action<T> onNext)
        {
            _onNext = onNext;
        }

        public void OnNext(T value)
        {
            _onNext(value);
        }

        public void OnError(Exception error)
        {
            
        }

        public void OnCompleted()
        {

        }
    }
}
