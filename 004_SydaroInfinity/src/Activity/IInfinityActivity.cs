using System;

namespace Sydaro.Infinity.Activity {

// This interface is the interface that you must implement. One instance of the class
// is instantiated by Infinity and will process all tickets assigned to you.
public interface IInfinityActivity {

  // The Initialize function is called by Infinity once when a processor
  // requests that it be loaded. It may be called in a processor configured
  // for concurrent processing, or in a processor that is not.
  //
  // The "service" supplied in Initialize is guaranteed valid for the duration of your DLL
  // being loaded. Infinity will call your Shutdown function first, and then it will
  // unload your DLL. After that, the service will no longer be valid (pointer destroyed).
  //
  // The processorId is intended for Infinity system use and for helping you understand
  // which instance your DLL is running in. While you may store any data you like here
  // for your private use, but keep in mind that if the data did not originate from Infinity
  // services, then you should provide your own methods of synchronization. Also, if you
  // allocate memory in this call, be sure to deallocate it either in your Shutdown function
  // or in your destructor.
  //
  // Here, you can use the service object to read log level, install data in your
  // own object, and so forth.
  //
  // Insights placed in the ticket (per processor) will remain with the ticket until
  // the ticket is destroyed.
  void Initialize(IInfinityProcessorServices service, System.Guid processorId);

  // When an activity is loaded into a processor, the activity's instance is assigned to that processor.
  // It will only receive tickets to process from that processor, and its Shutdown function
  // will be called when the processor is about to be shutdown, reloaded, or removed.
  void Shutdown();

  // ProcessItem is called for each ticket that is to be processed by your activity.
  // Consult the Ticket class documentation for information about what information is
  // available to you. The ProcessorServices object provides you with ways to communicate
  // with Infinity services and take appropriate action.
  //
  // Examine the ticket and do whatever you need to do. If you encounter any
  // errors during processing, log the errors. The ticket's status will be automatically
  // set to CLEAN upon completion, but you may change it to indicate whatever is appropriate.
  //
  // After an activity has completed, modified tickets are sent to subsequent activities
  // for processing based on the routing tag returned from ProcessItem. After all activities
  // have completed, the ticket is discarded (all activity-specific insights are destroyed).
  // Feel free to make this as long duration processing as you need.
  string ProcessItem(Ticket.InfinityTicket ticket);

  // Abort should be implemented for any processing that could take too long. This is important
  // for services that must shutdown quickly, or processors that must be unloaded quickly.
  // If ProcessItem should not take long by nature, simply provide empty implementation.
  // It will be called (via a different thread than ProcessItem) when a service wants ProcessItem
  // to return prematurely. If you need to perform clean up at that time, feel free to do so.
  // ProcessItem MUST return after Abort is called, or the service may decide to terminate
  // the process or wait before unloading your DLL. After ProcessItem returns after Abort, no more
  // calls to this object are made, and thus no more calls to this object virtual functions,
  // and no calls to your object destructor are made.
  void Abort();

}
}
