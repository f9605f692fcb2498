using System;

using static System.Math;

namespace PRIRONOR.Util
{
    /// <summary>
    /// Turns the three IObserver callbacks into events, so a caller can attach handlers instead of
    /// writing an observer class; each callback raises its event only when a handler is attached
    /// and otherwise does nothing.
    /// </summary>
    public class SettableObserver<TResult> : IObserver<TResult>
    {

        public delegate void NextEventHandler(TResult Result);
        public delegate void CompletedEventHandler();
        public delegate void ErrorEventHandler(Exception exception);

        public event CompletedEventHandler Completed;
        public event NextEventHandler Next;
        public event ErrorEventHandler Error;

        public void OnCompleted()
        {
            if (Completed != null)
                Completed();
        }

        public void OnError(Exception error)
        {
            if (Error != null)
                Error(error);
        }

        public void OnNext(TResult value)
        {
            if (Next != null)
                Next(value);
        }

    }
}
