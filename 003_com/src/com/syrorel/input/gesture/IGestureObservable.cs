using System;

namespace com.syrorel.input.gesture
{
    /// <summary>
    /// Pushes a gesture each time one starts; OnPause stops listening to the input, OnResume starts again.
    /// </summary>
    public interface IGestureObservable : IObservable<IGesture>, IDisposable
    {
        void OnPause();
        void OnResume();
    }
}
