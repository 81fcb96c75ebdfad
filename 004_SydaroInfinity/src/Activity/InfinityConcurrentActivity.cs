using Sydaro.Infinity.Ticket;

namespace Sydaro.Infinity.Activity {

// This interface defines an activity interface that supports concurrent
// activity instances. All instances of an activity must be able to operate
// independent of one another. Otherwise, you should use the single-threaded
// activity interface. Comments are described in the IInfinityActivity.cs
// file. Only difference is GetFileStream (instances don't own process until
// Initialize and Shutdown are called)


// We need to derive this instead of defining a new routing activity since 
// we have to wrap this core interface in an additional layer.
public interface IInfinityConcurrentActivity {
  /// <summary>
  /// Services are passed on every call instead of stored at Initialize, because concurrent
  /// instances do not own the process between Initialize and Shutdown.
  /// </summary>
  void Initialize(IInfinityProcessorServices service);
  void Shutdown(IInfinityProcessorServices services);
  string ProcessItem(IInfinityProcessorServices services, InfinityTicket ticket);
}

// This defines the interface needed for least-lock imperfect cancellation
// of a specific ticket event processing in a processor host. Cancellation will
// only affect the processing of the InfinityTicket specified to the Abort function.
// Therefore, this interface cannot override the original Abort() function used for
// non-concurrent processors.
public interface IInfinityConcurrentAbortable {
  /// <summary>
  /// The ticket argument names which in-flight item to cancel, so one instance can abort a single
  /// ticket while others keep running.
  /// </summary>
  void Abort(IInfinityProcessorServices services, Ticket.InfinityTicket ticket);
}
}
