// Stand-in for the Windows Phone 7 SDK's own Rx, Microsoft.Phone.Reactive: hands on to System.Reactive.
// There is no UI thread here: ObserveOnDispatcher delivers on the current SynchronizationContext when
// there is one, else where the value arrives.
using System;
using System.Threading;
using Rx = System.Reactive.Linq.Observable;

namespace Microsoft.Phone.Reactive
{
  public static class Observable
  {
    public static IObservable<long> Interval(TimeSpan period)
    {
      return Rx.Interval(period);
    }

    public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period)
    {
      return Rx.Timer(dueTime, period);
    }

    public static IObservable<TEventArgs> FromEvent<TEventArgs>(object target, string eventName) where TEventArgs : EventArgs
    {
      return Rx.Select(Rx.FromEventPattern<TEventArgs>(target, eventName), e => e.EventArgs);
    }

    public static IObservable<TResult> Select<TSource, TResult>(this IObservable<TSource> source, Func<TSource, TResult> selector)
    {
      return Rx.Select(source, selector);
    }

    public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left,
      IObservable<TRight> right, Func<TLeft, TRight, TResult> selector)
    {
      return Rx.CombineLatest(left, right, selector);
    }

    public static IObservable<TSource> ObserveOnDispatcher<TSource>(this IObservable<TSource> source)
    {
      var context = SynchronizationContext.Current;
      return context == null ? source : Rx.ObserveOn(source, context);
    }
  }
}
