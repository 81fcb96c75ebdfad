using System;
using Sydaro.Infinity.Activity;

namespace Sydaro.Infinity.Service {
// Processors are required to implement and make accessible a manager class which implements this interface.
// Once the service layer dynamically links on a InfinityActivity, the InfinityProcessorProxy will
// be instantiated. Thus proxy will be used by the activity

// The InfinityProcessorProxy will have a handle to the activity interface pointer provided in IInfinityProcessorServices
// The IInfinityProcessorServicesHost interface is intended to abstract the source process behind a common interface such
// that the native and .NET sides are the same to the activity. It is used by the IInfinityActivity interface.
public interface IInfinityProcessorServicesHost {
        
  /// <summary>
  /// Every host call takes the processor ID so one host can route calls from many loaded activities
  /// to the right processor.
  /// </summary>
  void HostLog(Guid processorId, LogLevel level, string message);
  LogLevel HostGetLogLevel(Guid processorId);
  /// <summary>
  /// Mirrors GetFileStream, which returns null for non-file tickets or files too large to stream.
  /// </summary>
  System.IO.Stream HostGetFileStream(Guid processorId);
  string HostGetFilePath(Guid processorId);
  string HostGetActivityPath(Guid processorId);
  object HostGetParser(Guid processorId, string parserType);

  void HostStoreFeaturesJson(Guid processorId, string featuresName, string featuresJson);
  void HostStoreAttribute(Guid processorId, string name, string value);
  /// <summary>
  /// The parent ticket may be null when the submitted file is unrelated to another file.
  /// </summary>
  void HostSubmitFile(Guid processorId, Ticket.InfinityTicket parentTicket, string path);
  void HostSubmitFileBytes(Guid processorId, Ticket.InfinityTicket parentTicket, byte[] content);
}
}
