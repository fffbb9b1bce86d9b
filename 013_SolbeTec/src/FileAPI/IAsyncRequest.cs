using System;
using System.Threading.Tasks;

using Core.CoreOS.FileAPI;

namespace SolbeTec.FileAPI
{
	/// <summary>
	/// Interface for an asynchronous request object.
	/// </summary>
  public interface IAsyncRequest : IComparable<IAsyncRequest>, IDisposable
	{
    /// <summary>
    /// Execute returns a Task for the work. ResultOperation is a separate synchronous call.
    /// </summary>
    public Task Execute();
    public void ResultOperation();
    public int Priority { get; set; }
  }
}
