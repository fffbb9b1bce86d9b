/*
 * Contracts for a queue of asynchronous requests. A request has a settable priority, an awaitable
 * Execute step, a separate ResultOperation step, and comparability so requests can be ordered. The
 * queue can clear, queue, prioritise and dispatch completed requests. A file request adds a
 * FileError result, plus done callbacks and a blocking wait.
 */
using System;
using System.Threading.Tasks;

using CoreFileAPI = Core.CoreOS.FileAPI;

namespace SolbeTec.FileAPI
{
    // A queued file operation.
    public delegate Task FileOperation();

    public interface IAsyncQueue : IDisposable
    {
        void Clear();

        void QueueRequest(IAsyncRequest _request);

        bool DispatchCompletedRequests(int _amount = -1);

        bool PrioritiseRequest(IAsyncRequest _request);
    }

    public interface IAsyncRequest : IComparable<IAsyncRequest>, IDisposable
    {
        int Priority { get; set; }

        Task Execute();

        void ResultOperation();
    }

    public interface IFileRequest
    {
        CoreFileAPI.FileError Result { get; set; }

        void done(CoreFileAPI.FileOpCompleteCallback _oncomplete, CoreFileAPI.FileOpErrorCallback _onerror);

        CoreFileAPI.FileError wait();
    }
}
