/*
 * Extension methods that add UniRx operators for slicing, sliding windows, state tagging,
 * first-value capture, time- and frame-based gating, subscription and disposal hooks,
 * cancellation-token wiring and logging. Most operators are built from UniRx's Do, Where, Select
 * and Observable.Create, and several keep their working state in locals captured when the method
 * is called. The two throttle operators use DoOnFirstOrFirstAfterOnCompeted to start watching
 * their signal on the first value and DoOnFinally to release it when the sequence ends. Every
 * token operator goes through AddToken, which registers its callback after subscribing via
 * DoAfterSubscribe and removes it via DoBeforeDispose.
 */
namespace com.syrorel.util {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using Collections.Pooled;
  using JetBrains.Annotations;
  using CalvaZo.syrorel.util.Runtime.task;
  using UniRx;
  using UnityEngine;
  using Debug = UnityEngine.Debug;
  using Object = System.Object;

  public static class ObservableExtension {

    public static IObservable<IObservable<T>> Slice<T>([NotNull] this IObservable<T> source, [NotNull] Func<T, bool> start, int? observerCapacity = null) {
      // Forwards to SliceObservable, passing observerCapacity through as observersCapacity; it may
      // be null.
      return new com.syrorel.toolkit.rx.SliceObservable<T>(
        source: source,
        start: start,
        observersCapacity: observerCapacity
      );
    }

    /// <summary>
    /// Tags each source value with its place in a run. The first value after subscribing, or after
    /// an end, is Start and later ones are Performing. Each completion or error becomes a Competed
    /// item with a default value and the exception, if any. The output observer is never sent
    /// OnError or OnCompleted here. Example: values a and b followed by completion yield (Start,a),
    /// (Performing,b), (Competed,default,null).
    /// </summary>
    public static IObservable<(State state, T value, Exception exception)> AsStateObservable<T>(
      this IObservable<T> source,
      bool isRepeatableSource = false,
      [CallerMemberName] string memberName = "",
      [CallerFilePath] string sourceFilePath = "",
      [CallerLineNumber] int sourceLineNumber = 0) {
      return Observable.Create<(State state, T value, Exception exception)>(
        observer => {
          // Starts true so that the very first value is reported as Start.
          var lastStateIsCompeted = true;
          var isSubscribing       = false;

          IDisposable   un        = null;

          IObserver<T> sourceObserver = null;
          sourceObserver = Observer.Create<T>(
            onNext: (v) => {
              if (lastStateIsCompeted) {
                observer.OnNext((State.Start, v, null));
                lastStateIsCompeted = false;
              } else {
                observer.OnNext((State.Performing, v, null));
              }
            },
            onError: (exception) => {
              // isSubscribing is true only while a resubscribe is running. An end arriving then
              // means the source finished synchronously inside Subscribe, which would recurse
              // without bound, so it throws with the caller's location instead.
              if( isSubscribing) throw new Exception( $"Unstoppable loop detected ({memberName} at {sourceFilePath}:{sourceLineNumber})");
              observer.OnNext((State.Competed, default, exception));
              lastStateIsCompeted = true;

              // With isRepeatableSource the source is subscribed again after each end, so one
              // output subscription spans many runs of the source. Otherwise the output goes quiet
              // after the Competed item.
              if (isRepeatableSource) {
                un?.Dispose();

                isSubscribing = true;
                un            = source.Subscribe(sourceObserver);
                isSubscribing = false;
              }
            },
            onCompleted: () => {
              
              if( isSubscribing) throw new Exception( $"Unstoppable loop detected ({memberName} at {sourceFilePath}:{sourceLineNumber})");

              observer.OnNext((State.Competed, default, null));
              lastStateIsCompeted = true;

              if (isRepeatableSource) {
                un?.Dispose();

                isSubscribing = true;
                un            = source.Subscribe(sourceObserver);
                isSubscribing = false;
              }
            });

          var first = source.Subscribe(sourceObserver);
          // A source that ended during this subscribe is already subscribed again in un.
          un = un ?? first;

          // Disposes whatever un holds at disposal time, which is the latest resubscription rather
          // than the first one.
          return Disposable.Create(() => un.Dispose());
        }
      );
    }

    /// <summary>
    ///   <para>Buffer Sequence is called SlidingBuffer</para>
    /// </summary>
    public static IObservable<IEnumerable<T>> Scan<T>(this IObservable<T> source, int count) {
      // The window must hold at least two values. Once the queue is full, each value first drops
      // the oldest entry and is then enqueued, and output starts only when the window is full.
      // Example with count 3 and values 1,2,3,4: nothing for 1 and 2, then [1,2,3], then [2,3,4].
      // The emitted enumerable is the queue itself rather than a copy, so later values change what
      // it yields.
      if (count < 2) throw new ArgumentOutOfRangeException("count");

      var queueBuf = new Queue<T>(count);

      return
      source
      .Do((t) => {
        if (!(queueBuf.Count < count)) {
          queueBuf.Dequeue();
        }

        queueBuf.Enqueue(t);
      })
      .Where(_ => queueBuf.Count >= count)
      .Select(_ => queueBuf.AsEnumerable());
    }

    /// <summary>
    /// Emits the first value that passes match, or simply the first value when match is null, and
    /// then completes. If the source ends without such a value, the output completes or errors
    /// without one.
    /// </summary>
    public static IObservable<T> FirstOrEmpty<T>(this IObservable<T> source, Func<T, bool> match = null) {
      return Observable.Create<T>(observer => {
        IDisposable un = null;
        var         sourceObserver = Observer.Create<T>(
          onNext: (v) => {
            if (match != null && !match(v)) return;

            observer.OnNext(v);
            observer.OnCompleted();

            // un is still null when the source emits during its own Subscribe call. In that case
            // nothing is disposed here, and the subscription returned below is left to the
            // subscriber.
            un?.Dispose();
          },
          onError: exception => {
            observer.OnError(exception);
            un?.Dispose();
          },
          onCompleted: () => {
            observer.OnCompleted();
            un?.Dispose();
          }
        );

        un = source.Subscribe(sourceObserver);

        return un;
      });
    }

    /// <summary>   
    ///     <para>This overload give you <see cref="System.Memory{T}"/> or <see cref="PooledList{T}"/> that more cache friendly than <see cref="System.Linq.Enumerable.Take{TSource}"/></para>
    ///     <para>Buffer Sequence is called SlidingBuffer</para>
    /// </summary>
    public static IObservable<T> Scan<T>(this IObservable<T> source, [NotNull] Memory<T> buff) {
      // Requires at least two slots. Each value is written into buff through Panning with a step
      // of 1, and count climbs to the buffer length and then holds there. Values pass on unchanged
      // only from then on. With a 3-slot buffer the first two values are filtered out, and the
      // third and every later one pass.
      if (buff.Length < 2) throw new ArgumentOutOfRangeException("buff");

      var count = 0;
      var len   = buff.Length;
      return
      source
      .Do(
        t => {
          buff.Span.Panning(1, _ => t
          );

          if (count < len) {
            count++;
          }
        }
      )
      .Where(_ =>
        count >= len
      )
      ;
    }

    /// <summary>
    ///   <para>(Pooled version)Make observable sequence that can be a new sequence When the source sequence is finished. And the count of produced sequence is equal to the number of times Onxxx is called during the first period.</para>
    /// </summary>
    /// <returns>you MUST dispose the closed resouce manually when the sequance finished</returns>
    public static IObservable<PooledList<T>> BuffUntilCompete<T>(
      this IObservable<T> source,
      [CallerMemberName] string memberName = "",
      [CallerFilePath] string sourceFilePath = "",
      [CallerLineNumber] int sourceLineNumber = 0)
    {
      // One list is created at call time and collects every value. On completion it is emitted
      // once, followed by completion. An error is sent downstream as a new exception that wraps
      // the original and names the caller's member, file and line.
      var lst = new PooledList<T>();

      return Observable.Create<PooledList<T>>(
        (observer) => {
          var un = source.Subscribe(
            onNext: (T v) => lst.Add(v),
            onError: exception => {
              var errormsg = memberName + "(at " + sourceFilePath + ":" + sourceLineNumber + ")";
              var e        = new Exception(errormsg, exception);
              observer.OnError(e);
            },
            onCompleted: () => {
              observer.OnNext(lst);
              observer.OnCompleted();
            }
          );

          return un;
        }
      );
    }

    /// <summary>
    /// <para>return the last values from all values in the last time range.</para>
    /// <para>Exsample:<br />
    ///
    /// <code>counter = observable.TimeScan(1) // Set 1 second range</code>
    ///
    /// The counter will be :
    /// - first  second :  10 , 20 , 30 , 40 , 50                  = [ 10 , 20 , 30 , 40 , 50 ]
    /// - second second :  10 , 20 , 30 , 40 , 50   , 60 , 70      = [             50 , 60 , 70 ]
    /// - third  second :             50 , 60 , 70 , 80 , 90 , 100 = [                 70 , 80 , 90 , 100 ]
    ///
    /// </para>
    /// </summary>
    /// <param name="isReadTime">determine to read time from unity Time.time or realtimeSinceStartup</param>
    /// <returns> the buffer contain the last value in range second </returns>
    /// SecondBuff Sequence
    public static IObservable<Queue<T>> TimeScan<T>(this IObservable<T> source, float second, bool isReadTime = false) {
      // Each value is queued together with its expiry, now plus second, and after each insert the
      // loop drops every entry whose expiry has already passed. The newest entry always survives
      // because its expiry lies second ahead. Output starts only after the first drop, once the
      // stream has run longer than one window, and each emission is the same queue instance.
      // Example with second 1: values at 0.0 and 0.5 emit nothing, and a value at 1.2 drops the
      // 0.0 entry (expired at 1.0) and emits the 0.5 and 1.2 values.
      if (second <= 0f) throw new ArgumentOutOfRangeException("second");

      var queueBuf = new Queue<T>();
      var timeBuf = new Queue<float>();
      var firstDequeueHasDone = false;

      return
      source
      .Do(t => {
        var _timeNow = isReadTime ? Time.realtimeSinceStartup : Time.time;

        queueBuf.Enqueue( t );
        timeBuf.Enqueue(_timeNow + second);

        while (_timeNow > timeBuf.Peek()) {
          queueBuf.Dequeue();
          timeBuf.Dequeue();

          if (!firstDequeueHasDone) firstDequeueHasDone = true;
        }
      })
      .Where(_ => firstDequeueHasDone)
      .Select(_ => queueBuf)
      ;
    }

    /// <summary>
    /// Lets a value through only if the throttle signal fired less than keepCloseTimeout before it.
    /// The throttle is subscribed on the first value, and again on the first value after each
    /// completion, and it is released when the sequence ends. Until a signal arrives,
    /// lastThrottleTime is DateTime.MinValue, so the gap far exceeds any ordinary timeout and
    /// values are dropped. competeToken completes the output and cancelToken errors it.
    /// </summary>
    public static IObservable<T> ThrottleWithTimeout<T>(
      this IObservable<T> source, IObservable<Unit> throttle, TimeSpan keepCloseTimeout,
      bool realtime                   = false,
      CancellationToken competeToken = default,
      CancellationToken cancelToken   = default) {

      IDisposable unsubscribeTrottle = null;
      var         lastThrottleTime   = DateTime.MinValue;

      var processed =
      source.DoOnFirstOrFirstAfterOnCompeted((t) => {
        unsubscribeTrottle = throttle.Subscribe((_) => {
          // Game time is turned into a DateTime by offsetting the Unix epoch, so both branches
          // produce DateTimes and the difference below is a TimeSpan. The realtime branch uses the
          // wall clock instead.
          if (realtime) {
            lastThrottleTime = DateTime.Now;
          }
          else {
            lastThrottleTime = DateTime.UnixEpoch.AddSeconds(Time.time);
          }
        });
      }).DoOnFinally(() => {
        unsubscribeTrottle?.Dispose();
      }).Where(_ => {
        DateTime now;

        if (realtime) {
          now = DateTime.Now;
        }
        else {
          now = DateTime.UnixEpoch.AddSeconds(Time.time);
        }

        return (now - lastThrottleTime) < keepCloseTimeout;
      })
      .AddOnCompetedToken(competeToken)
      .AddOnErrorToken(cancelToken)
      ;

      return processed;
    }

    /// <summary>
    /// Counts frames of the chosen loop, starting at the first value, and each throttle signal
    /// resets the count. A value passes only when more than keepCloseFrameCount frames have gone by
    /// since the last signal or the last passed value, and passing resets the count. Example with
    /// keepCloseFrameCount 2: a value three frames after a signal passes, while one two frames
    /// after it is dropped.
    /// </summary>
    public static IObservable<T> ThrottleWithFrameOut<T>(
      this IObservable<T> source, IObservable<Unit> throttle, int keepCloseFrameCount,
      FrameCountType frameCountType     = FrameCountType.Update,
      CancellationToken competeToken   = default,
      CancellationToken cancelToken     = default) {
      IDisposable unsubscribeTrottle      = null;
      IDisposable unsubscribeFrameCounter = null;
      var         framePass               = 0;

      var processed =
      source.DoOnFirstOrFirstAfterOnCompeted((t) => {
        unsubscribeTrottle = throttle.Subscribe(_ => {
          framePass = 0;
        });

        unsubscribeFrameCounter =
        (frameCountType switch {
          FrameCountType.Update        => Observable.EveryUpdate(),
          FrameCountType.FixedUpdate   => Observable.EveryFixedUpdate(),
          FrameCountType.EndOfFrame    => Observable.EveryEndOfFrame(),
          _                                => throw new ArgumentOutOfRangeException(nameof(frameCountType), frameCountType, null)
        })
        .Subscribe(_ => framePass++);
      }).DoOnFinally(() => {
        unsubscribeTrottle?.Dispose();
        unsubscribeFrameCounter?.Dispose();
      }).Where(_ => {
        if (framePass > keepCloseFrameCount) {
          framePass = 0;
          return true;
        }
        else return false;
      })
      .AddOnCompetedToken(competeToken)
      .AddOnErrorToken(cancelToken)
      ;

      return processed;
    }

    /// <summary>
    /// <para> only call onFirst once when first value accure or first value accure after OnCompleted.</para>
    /// <para></para>
    /// <param name="source">recommended add <see cref="Scan<T>"/>、<see cref="ThrottleWithTimeout"/> or <see cref="ThrottleWithFrameOut"/> before call this. otherwise the function <paramref name="onFirstOrFirstAfterOnCompeted"/> may never call</param>
    /// </summary>
    public static IObservable<T> DoOnFirstOrFirstAfterOnCompeted<T>(this IObservable<T> source, [NotNull] Action<T> onFirstOrFirstAfterOnCompeted) {
      // The flag is reset by completion only, not by an error. It lives in the method call, so all
      // subscriptions to the returned sequence see the same flag.
      var waitingForFirst = true;

      return
      source
      .Do((v) => {
        if (waitingForFirst) {
          onFirstOrFirstAfterOnCompeted(v);
          waitingForFirst = false;
        }
      })
      .DoOnCompleted(() => {
        waitingForFirst = true;
      })
      ;
    }

    /// <summary>
    /// Subscribes the observer to source first, then passes the source, the observer and that
    /// subscription to the callback. Whatever the callback returns is the subscription the caller
    /// receives, so it can wrap or replace it.
    /// </summary>
    public static IObservable<T> DoAfterSubscribe<T>(this IObservable<T> source, [NotNull] Func<IObservable<T>, IObserver<T>, IDisposable, IDisposable> onAfterSubscribe) {
      return Observable.Create<T>(
        observer => {
          var un  = source.Subscribe(observer);
          return onAfterSubscribe(source, observer, un);
        }
      );
    }

    /// <summary>
    /// Runs the callback and hands back the original subscription unchanged.
    /// </summary>
    public static IObservable<T> DoAfterSubscribe<T>(this IObservable<T> source,  [NotNull] Action<IObservable<T>, IObserver<T>, IDisposable> onAfterSubscribe) {
      return DoAfterSubscribe(
        source,
        (observable, observer, unsubscribe) => {
          onAfterSubscribe(observable, observer, unsubscribe);
          return unsubscribe;
        }
      );
    }

    /// <summary>
    ///     <para> call onBeforeSubscribe before actually subscribe</para>
    /// 
    ///     <para>
    ///     <strong> don't forget to subscribe it! </strong>
    ///     </para>
    /// </summary>
    public static IObservable<T> DoBeforeSubscribe<T>(this IObservable<T> source, Func<IObservable<T>, IObserver<T>, IDisposable> onBeforeSubscribe) {
      // Nothing is subscribed here: the callback must subscribe observer itself and return that
      // subscription.
      return Observable.Create<T>(observer => onBeforeSubscribe(
        source,
        observer
      ));
    }

    /// <summary>
    ///     <para> call onBeforeSubscribe before actually subscribe</para>
    /// 
    ///     <para>
    ///     <strong> don't forget to subscribe it! </strong>
    ///     </para>
    /// </summary>
    public static IObservable<T> DoBeforeSubscribe<T>(this IObservable<T> source, Action<IObservable<T>, IObserver<T>> onBeforeSubscribe) {
      // Runs the callback, then subscribes the observer to the source and returns that
      // subscription.
      return source.DoBeforeSubscribe((observable, observer) => {
          onBeforeSubscribe(observable, observer);
          return observable.Subscribe(observer);
        }
      );
    }

    public static IDisposable DoAfterDispose(this IDisposable source, [NotNull] Action onDisposed) {
      return Disposable.Create(() => {
          source.Dispose();
          onDisposed();
        }
      );
    }

    /// <summary>
    /// The order matters to AddToken, which needs the token registration removed before the
    /// subscription is disposed.
    /// </summary>
    public static IDisposable DoBeforeDispose(this IDisposable source, [NotNull] Action onDisposing) {
      return Disposable.Create(() => {
          onDisposing();
          source.Dispose();
        }
      );
    }

    /// <summary>
    /// On cancellation the upstream subscription is disposed before OnCompleted, so no values
    /// follow the completion.
    /// </summary>
    public static IObservable<T> AddOnCompetedToken<T>(this IObservable<T> source, CancellationToken token) {
      return
      source.AddToken(token, (observer, disposable) => {
        disposable.Dispose();

        observer.OnCompleted();
      })
      ;
    }

    /// <summary>
    /// Ends the output with the exception that ReturnExceptionIfCancellationRequested gives for the
    /// token, after dropping the upstream subscription.
    /// </summary>
    public static IObservable<T> AddOnErrorToken<T>(this IObservable<T> source, CancellationToken token) {
      return
      source.AddToken(token, (observer, disposable) => {
        disposable.Dispose();

        observer.OnError(
          token.ReturnExceptionIfCancellationRequested()
        );
      })
      ;
    }

    /// <summary>
    /// Cancellation only drops the upstream subscription, and the observer gets no completion or
    /// error.
    /// </summary>
    public static IObservable<T> AddUnsubscribeToken<T>(this IObservable<T> source, CancellationToken token) {
      return
      source.AddToken(token, (observer, disposable) => {
        disposable.Dispose();
      })
      ;
    }

    /// <summary>
    /// Cancellation ends nothing here: it pushes one extra value from onTokenNext, and the
    /// subscription stays open.
    /// </summary>
    public static IObservable<T> AddOnNextToken<T>(this IObservable<T> source, CancellationToken token, Func<T> onTokenNext) {
      return
      source.AddToken(token, (observer, disposable) => {
        observer.OnNext( onTokenNext() );
      })
      ;
    }

    public static IObservable<T> AddToken<T>(this IObservable<T> source, CancellationToken token, [NotNull] Action<IObserver<T>, IDisposable> onTokenCancell) {
      // A token that can never be canceled, such as default, leaves the source untouched.
      if (!token.CanBeCanceled) return source;

      return source.DoAfterSubscribe((observable, observer, un) => {
        // Registered once per subscription, after it exists, so the callback always has a
        // subscription to dispose. An already canceled token runs the callback at once during
        // Register.
        var registration = token.Register(() => {
          onTokenCancell(observer, un);
        });

        // Removing the registration before disposing means disposing the output stops any later
        // cancellation callback.
        return un.DoBeforeDispose(registration.Dispose);
      });
    }

    /// <summary>
    ///    
    /// Make a resource close whenever the sequance finished (Same to DoOnCompletedOrOnError)
    /// 
    /// It will also be called after the first round subscribe
    /// 
    /// <para> Don't forget to add <paramref name="onDead"/> to subscription manually when you want to stop observable that inside the finished sequance. </para>
    /// </summary>
    public static IObservable<T> DoOnFinally<T>(this IObservable<T> source, [NotNull] Action onDead) {
      // The flag belongs to the call and is reset at each subscribe, so onDead runs at most once
      // for each subscription in turn.
      var haveDone = false;

      // Every terminal path below goes through invoke, so onDead runs once for whichever of error,
      // termination, cancellation or completion comes first.
      Action invoke = () => {
        if (!haveDone) {
          onDead();
          haveDone = true;
        }
      };

      return
      source
      .DoOnSubscribe(() => haveDone = false)
      .Catch((Exception exception) => {
        // The exception is passed on after onDead so that downstream still sees the error.
        invoke();
        throw exception;
      })
      .DoOnTerminate(invoke)
      .DoOnCancel(invoke)
      .DoOnCompleted(invoke)
      .DoOnError((_) => invoke())
      ;
    }

    public static IObservable<T> DoOnFirst<T>(this IObservable<T> source, Action<T> doOnFirst) {
      // The flag is never reset, so doOnFirst runs once for the returned sequence as a whole, not
      // once per subscription or per run.
      var notBeenRun = true;

      return
      source.Do((v) => {
        if (notBeenRun) {
          doOnFirst(v);
          notBeenRun = false;
        }
      });
    }

    /// <summary>
    /// <para>Logging observable while subscribing, inserted into between <see href="source">source observable</see> and <see cref="Observable.Do"> intermediary observable, as sequence element. The instance of run-time type is <see cref="UniRx.Notification"/> </para>
    /// </summary>
    public static IObservable<T> Log4Net<T>(
      this IObservable<T> source, string label = null, string loggername = null,
      [CallerMemberName] string memberName    = "",
      [CallerFilePath] string sourceFilePath = "",
      [CallerLineNumber] int sourceLineNumber = 0) {
      // Without a logger name, frame 0 of a trace that skips this method is the caller, and the
      // caller's declaring type names the logger.
      if (loggername == null) {
        var trace = new StackTrace(1);
        var f = trace.GetFrame(0);

        loggername = f.GetMethod().ReflectedType.Name;
      }

      label = label == null ? "" : "[" + label + "]";

      var log = log4net.LogManager.GetLogger(loggername);

      // Materialize turns each OnNext, OnError and OnCompleted into a Notification that is logged
      // with the label and caller location. Dematerialize turns it back, so the subscriber
      // receives the same notifications.
      return
      Observable.Dematerialize(
        source
        .Materialize()
        .Do((UniRx.Notification<T> x) =>
          log.Debug(label + x + $" ({memberName} at {sourceFilePath}:{sourceLineNumber})")
        ))
      .DoOnCancel(() =>
        log.Debug(label + "OnCancel" + $" ({memberName} at {sourceFilePath}:{sourceLineNumber})"))
      .DoOnSubscribe(() =>
        log.Debug(label + "OnSubscribe" + $" ({memberName} at {sourceFilePath}:{sourceLineNumber})"))
      ;
    }

    /// <summary>
    /// Cancelling the token disposes source, and disposing the returned object removes the
    /// registration and disposes source too. A token that is already canceled disposes source
    /// during Register.
    /// </summary>
    public static IDisposable AddTo(this IDisposable source, CancellationToken token) {
      var register = token.Register(source.Dispose);

      return Disposable.Create(() => {
          register.Dispose();
          source.Dispose();
        }
      );
    }

    /// <summary>
    /// Works the same as the token overload, using tokenSrc.Token.
    /// </summary>
    public static IDisposable AddTo(this IDisposable source, CancellationTokenSource tokenSrc) {
      var register = tokenSrc.Token.Register(source.Dispose);

      return Disposable.Create(() => {
          register.Dispose();
          source.Dispose();
        }
      );
    }

    [Obsolete("against official design")]
    public static IObservable<T> Resubscribe<T>(this IObservable<T> observable) {
      // Forwards every notification, and after forwarding an error or a completion it subscribes
      // to the source again and keeps forwarding.
      return RxUtil.CreatDelegateObservable<T>(observer => {
        IObserver<T>  midobserver = null;
        IDisposable disposable   = null;

        midobserver = RxUtil.CreatDelegateObserver<T>(onNext: observer.OnNext,
          onError: exception => {
            observer.OnError(exception);
            disposable?.Dispose();
            disposable = observable.Subscribe(midobserver);
          },
          onCompete: () => {
            observer.OnCompleted();
            disposable?.Dispose();
            disposable = observable.Subscribe(midobserver);
          });
        var first = observable.Subscribe(midobserver);
        // If the source ended during the first Subscribe, disposable already holds the
        // resubscription, which is kept instead of first.
        disposable = disposable ?? first;
        return Disposable.Create(() => disposable.Dispose());
      });
    }

    /// <summary>
    /// make an observer as Action/Delegate
    /// </summary>
    /// <returns>Subscription</returns>
    public static IDisposable SubscribeAsDelegateObserver<T>(
      this IObservable<T> source,
      Action<T>           onNext     = null,
      Action              onCompete  = null,
      Action<Exception>   onError    = null) {
      // At least one callback is required, and the callbacks are handed on in onNext, onError,
      // onCompete order.
      if (onNext == null && onCompete == null && onError == null) throw new Exception("use empty observer instead");

      return
      source.Subscribe(RxUtil.CreatDelegateObserver(onNext, onError, onCompete));
    }
  }
}
