using System.IO;

namespace Sydaro.Infinity.Activity {

// This is the set of exposed processor services that Infinity provides for you to
// communicate with its services and transform or add data in an InfinityTicket.
// Infinity provides an instance of this object in the Initialize function, each time
// ProcessItem is called, and in the Shutdown function.
public interface IInfinityProcessorServices {

  // You can issue log output messages into the Infinity system log with this function. Your messages
  // can be used for debugging, may appear in the system logs, and also may be sent to Management Console.
  void Log(LogLevel level, string message);

  // Returns the current log level value.
  LogLevel GetLogLevel();

  // Returns the stream object representing the file in the InfinityFileTicket that you are processing.
  // If the ticket presented to you is not an InfinityFileTicket, or if the file associated with the ticket was
  // too large to deliver to you via stream, then it returns null.
  //
  // NOTE: Every call to GetFileStream returns a new instance of the stream, so multiple activities
  // may call it and process the stream independently.
  Stream GetFileStream();

  // Returns the fully-qualitifed path for the location of the target
  // file on disk.  Will fail if the file size is too big (in general, stick
  // with GetFileStream when possible).
  string GetFilePath();

  // Returns the fully-qualitifed path for the Sydaro/InfinityService/ProcessorActivities/<name>
  // directory.
  string GetActivityPath();

  // Retrieve the parser available to parser activities for the given parser type
  object GetParser(string parserType);

  // Store a JSON string into the IFF database along with the file.
  void StoreFeaturesJson(string featuresName, string featuresJson);  

  // Store an attribute that may be queried by Infinity Management Console
  void StoreAttribute(string name, string value);

  // Submit a file for processing. The file will be processed independently, and results will be
  // associated with the parent ticket supplied.
  //
  // The path should be a fully-qualified path to the file to be transmitted. The file will be
  // transmitted from the current running process's security context.
  // The parent ticket can be null if the file is not related to another file.
  void SubmitFile(Ticket.InfinityTicket parentTicket, string path);

  // Submit a file for processing. The file will be processed independently, and results will be
  // associated with the parent ticket supplied.
  //
  // The content will be converted into an InfinityFileSampleStore document.
  // The parent ticket can be null if the file is not related to another file.
  void SubmitFileBytes(Ticket.InfinityTicket parentTicket, byte[] content);

}
}
