/*
 * Adapts IObserver to three events: each On call raises its event when a handler is attached and
 * does nothing otherwise. Dispose detaches every handler, so later notifications are dropped.
 */
namespace norrelor.syrorel.util.Runtime.tookit {
  using System;
  
  [Obsolete("using Observer.XXX instead")]
  public class Observer<T> : IObserver<T>, IDisposable {
    public event Action OnCompletedEvent;
    public event Action<Exception> OnErrorEvent;
    public event Action<T> OnNextEvent;

    public void OnCompleted() {
      OnCompletedEvent?.Invoke();
    }

    public void OnError(Exception error) {
      OnErrorEvent?.Invoke(error);
    }

    public void OnNext(T value) {
      OnNextEvent?.Invoke(value);
    }

    public void Dispose() {
      OnCompletedEvent = null;
      OnErrorEvent = null;
      OnNextEvent = null;
    }
  }
}
