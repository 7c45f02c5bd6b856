// Stand-in for UniRx's Unit, ISubject, Subject, BehaviorSubject and Notification: subjects hand on to System.Reactive's.
using System;
using RxSubjects = System.Reactive.Subjects;

namespace UniRx
{
    [Serializable]
    public readonly struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = default;
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
        public static bool operator ==(Unit a, Unit b) => true;
        public static bool operator !=(Unit a, Unit b) => false;
    }

    public interface ISubject<T> : IObserver<T>, IObservable<T> { }

    public class Subject<T> : ISubject<T>, IDisposable
    {
        readonly RxSubjects.SubjectBase<T> inner;
        public Subject() : this(new RxSubjects.Subject<T>()) { }
        private protected Subject(RxSubjects.SubjectBase<T> inner) => this.inner = inner;
        public bool HasObservers => inner.HasObservers;
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    /// <summary>A Subject over Rx's BehaviorSubject (in UniRx a type of its own).</summary>
    public sealed class BehaviorSubject<T> : Subject<T>
    {
        /// <summary>
        /// UniRx's BehaviorSubject has a Value property that holds the latest value. This stub has
        /// none, so the current value can be read only by subscribing, which hands it over at once.
        /// </summary>
        public BehaviorSubject(T defaultValue) : base(new RxSubjects.BehaviorSubject<T>(defaultValue)) { }
    }

    /// <summary>One OnNext, OnError or OnCompleted, as Materialize yields it.</summary>
    public sealed class Notification<T>
    {
        internal readonly System.Reactive.Notification<T> Inner;
        internal Notification(System.Reactive.Notification<T> inner) => Inner = inner;
        public override string ToString() => Inner.ToString();
    }
}
