// Stands in for the progress manager of the language-server client package (not served): routes the
// server's `$/progress` notifications to whoever monitors their token, and sends a request that may
// answer in partial results, gathering those with its response (LSP 3.17, "Partial Result Progress").
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using MediatR;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;

namespace OmniSharp.Extensions.LanguageServer.Client;

internal sealed class ProgressManager : IProgressManager, IProgressHandler
{
    private readonly LanguageClient client;
    private readonly ConcurrentDictionary<ProgressToken, Action<JToken>> monitors = new();

    public ProgressManager(LanguageClient client) => this.client = client;

    public IScheduler Scheduler => System.Reactive.Concurrency.Scheduler.Default;

    /// <summary>`$/progress`: a value for a token nobody monitors (any more) is dropped.</summary>
    public Task<Unit> Handle(ProgressParams request, CancellationToken cancellationToken)
    {
        if (request.Token != null && monitors.TryGetValue(request.Token, out var monitor))
            monitor(request.Value);
        return Unit.Task;
    }

    internal void Watch(ProgressToken token, Action<JToken> onValue) => monitors[token] = onValue;
    internal void Unwatch(ProgressToken token) => monitors.TryRemove(token, out _);
    internal T Read<T>(JToken value) => value.ToObject<T>(client.Serializer.JsonSerializer)!;

    public IProgressObservable<T> Monitor<T>(ProgressToken token) => Monitor(token, Read<T>);

    public IProgressObservable<T> Monitor<T>(ProgressToken token, Func<JToken, T> factory) => new ProgressObservable<T>(this, token, factory);

    // A request of one partial result (TItem) at a time: the response is the result; without one,
    // the last partial result makes it (factory) or the partial results are folded into it (reducer).
    public IRequestProgressObservable<TItem, TResult> MonitorUntil<TItem, TResult>(IPartialItemRequest<TResult, TItem> request, Func<TItem, TResult> factory, CancellationToken cancellationToken) where TResult : TItem
        => Send<TItem, TResult>(request, (response, parts) => response ?? (parts.Count > 0 ? factory(parts[^1]) : response), response => new TItem[] { response }, cancellationToken);

    public IRequestProgressObservable<TItem, TResult> MonitorUntil<TItem, TResult>(IPartialItemRequest<TResult, TItem> request, Func<TResult, TItem, TResult> reducer, CancellationToken cancellationToken) where TResult : TItem
        => Send<TItem, TResult>(request, (response, parts) => parts.Aggregate(response, reducer), response => new TItem[] { response }, cancellationToken);

    public IRequestProgressObservable<TItem, TResult> MonitorUntil<TItem, TResult>(IPartialItemRequest<TResult, TItem> request, Func<TItem, TResult> factory, Func<TResult, TItem> reverseFactory, CancellationToken cancellationToken)
        => Send<TItem, TResult>(request, (response, parts) => response ?? (parts.Count > 0 ? factory(parts[^1]) : response), response => new[] { reverseFactory(response) }, cancellationToken);

    public IRequestProgressObservable<TItem, TResult> MonitorUntil<TItem, TResult>(IPartialItemRequest<TResult, TItem> request, Func<TResult, TItem, TResult> reducer, Func<TResult, TItem> reverseFactory, CancellationToken cancellationToken)
        => Send<TItem, TResult>(request, (response, parts) => parts.Aggregate(response, reducer), response => new[] { reverseFactory(response) }, cancellationToken);

    public IRequestProgressObservable<TItem, TResult> MonitorUntil<TItem, TResult>(IPartialItemWithInitialValueRequest<TResult, TItem> request, Func<TResult, TItem, TResult> reducer, CancellationToken cancellationToken) where TResult : TItem
        => Send<TItem, TResult>(request, (response, parts) => parts.Aggregate(response, reducer), response => new TItem[] { response }, cancellationToken);

    // A request of many items: partial results are arrays of items; the result is the response
    // itself when none came, else the items of the partial results and of the response together.
    public IRequestProgressObservable<IEnumerable<TItem>, TResponse> MonitorUntil<TResponse, TItem>(IPartialItemsRequest<TResponse, TItem> request, Func<IEnumerable<TItem>, TResponse> factory, CancellationToken cancellationToken) where TResponse : IEnumerable<TItem>?
        => Send<IEnumerable<TItem>, TResponse>(request, (response, parts) => parts.Count == 0 ? response : factory(parts.SelectMany(x => x).Concat(response ?? Enumerable.Empty<TItem>()).ToList()), response => new IEnumerable<TItem>[] { response! }, cancellationToken);

    public IRequestProgressObservable<TItem> MonitorUntil<TItem>(IPartialItemsRequest<Container<TItem>, TItem> request, CancellationToken cancellationToken)
        => new ItemsRequestProgressObservable<TItem>(request, this, () => client.SendRequest(request, cancellationToken), (response, parts) => parts.Count == 0 ? response : new Container<TItem>(parts.SelectMany(x => x).Concat(response ?? Enumerable.Empty<TItem>())), response => new IEnumerable<TItem>[] { response });

    public IRequestProgressObservable<IEnumerable<TItem>, TResponse> MonitorUntil<TResponse, TItem>(IPartialItemsWithInitialValueRequest<TResponse, TItem> request, Func<TResponse, IEnumerable<TItem>, TResponse> reducer, CancellationToken cancellationToken) where TResponse : IEnumerable<TItem>?
        => Send<IEnumerable<TItem>, TResponse>(request, (response, parts) => parts.Count == 0 ? response : reducer(response, parts.SelectMany(x => x).ToList()), response => new IEnumerable<TItem>[] { response! }, cancellationToken);

    // Reporting progress of this side's own work: the client answers no request with partial results.
    public IProgressObserver<T> For<T>(ProgressToken token, CancellationToken cancellationToken) => throw new NotSupportedException("The client reports no progress of its own.");
    public IProgressObserver<TItem> For<TResponse, TItem>(IPartialItemRequest<TResponse, TItem> request, CancellationToken cancellationToken) => throw new NotSupportedException("The client reports no progress of its own.");
    public IProgressObserverWithInitialValue<TInitial, TItem> For<TInitial, TItem>(IPartialItemWithInitialValueRequest<TInitial, TItem> request, CancellationToken cancellationToken) where TInitial : TItem => throw new NotSupportedException("The client reports no progress of its own.");
    public IProgressObserver<IEnumerable<TItem>> For<TResponse, TItem>(IPartialItemsRequest<TResponse, TItem> request, CancellationToken cancellationToken) where TResponse : IEnumerable<TItem>? => throw new NotSupportedException("The client reports no progress of its own.");
    public IProgressObserverWithInitialValue<TInitial, IEnumerable<TItem>> For<TInitial, TItem>(IPartialItemsWithInitialValueRequest<TInitial, TItem> request, CancellationToken cancellationToken) where TInitial : IEnumerable<TItem>? => throw new NotSupportedException("The client reports no progress of its own.");

    private RequestProgressObservable<TPart, TResult> Send<TPart, TResult>(IRequest<TResult> request, Func<TResult, List<TPart>, TResult> complete, Func<TResult, IEnumerable<TPart>> lastParts, CancellationToken cancellationToken)
        => new((IPartialResultParams)request, this, () => client.SendRequest(request, cancellationToken), complete, lastParts);
}

/// <summary>The values `$/progress` brings for one token, until disposed.</summary>
internal sealed class ProgressObservable<T> : IProgressObservable<T>
{
    private readonly ProgressManager manager;
    private readonly ReplaySubject<T> values = new();

    public ProgressObservable(ProgressManager manager, ProgressToken token, Func<JToken, T> factory)
    {
        this.manager = manager;
        ProgressToken = token;
        manager.Watch(token, value => values.OnNext(factory(value)));
    }

    public ProgressToken ProgressToken { get; }
    public Type ParamsType => typeof(T);
    public IDisposable Subscribe(IObserver<T> observer) => values.Subscribe(observer);

    public void Dispose()
    {
        manager.Unwatch(ProgressToken);
        values.OnCompleted();
    }
}

/// <summary>A request sent with a partial result token: the partial results as they come, then the
/// response's own; awaited, the whole result.</summary>
internal class RequestProgressObservable<TPart, TResult> : IRequestProgressObservable<TPart, TResult>
{
    private readonly ReplaySubject<TPart> parts = new();
    private readonly Task<TResult> result;

    /// <summary>Watches the request's partial result token, if the caller gave it one (without one the
    /// server sends no partial results), then sends the request; complete makes the result from the
    /// response and the partial results.</summary>
    public RequestProgressObservable(IPartialResultParams request, ProgressManager manager, Func<Task<TResult>> send, Func<TResult, List<TPart>, TResult> complete, Func<TResult, IEnumerable<TPart>> lastParts)
    {
        var token = ProgressToken = request.PartialResultToken;
        var received = new List<TPart>();
        if (token != null)
            manager.Watch(token, value =>
            {
                var part = manager.Read<TPart>(value);
                lock (received) received.Add(part);
                parts.OnNext(part);
            });
        result = Complete();

        void Unwatch()
        {
            if (token != null)
                manager.Unwatch(token);
        }

        async Task<TResult> Complete()
        {
            try
            {
                var answer = await send().ConfigureAwait(false);
                Unwatch();
                if (answer != null)
                    foreach (var part in lastParts(answer))
                        parts.OnNext(part);
                parts.OnCompleted();
                lock (received) return complete(answer, received);
            }
            catch (Exception e)
            {
                Unwatch();
                parts.OnError(e);
                throw;
            }
        }
    }

    public ProgressToken ProgressToken { get; }
    public Type ParamsType => typeof(TPart);
    public IDisposable Subscribe(IObserver<TPart> observer) => parts.Subscribe(observer);
    public Task<TResult> AsTask() => result;
    public System.Runtime.CompilerServices.TaskAwaiter<TResult> GetAwaiter() => result.GetAwaiter();
}

/// <summary>The same for a request whose result is a plain container of the items.</summary>
internal sealed class ItemsRequestProgressObservable<TItem> : RequestProgressObservable<IEnumerable<TItem>, Container<TItem>>, IRequestProgressObservable<TItem>
{
    public ItemsRequestProgressObservable(IPartialResultParams request, ProgressManager manager, Func<Task<Container<TItem>>> send, Func<Container<TItem>, List<IEnumerable<TItem>>, Container<TItem>> complete, Func<Container<TItem>, IEnumerable<IEnumerable<TItem>>> lastParts)
        : base(request, manager, send, complete, lastParts)
    {
    }
}
