using System;

namespace com.syrorel.input.gesture
{
    /// <summary>
    /// One performing gesture: pushes its data while it lasts and completes when it ends.
    /// </summary>
    public interface IGesture : IObservable<object>
    {
        /// <summary>
        /// Full name of the data type pushed by this gesture.
        /// </summary>
        string GestureDataType { get; }
    }
}
