namespace Sydaro.Infinity.Activity {
// Your activity can return a special routing tag, which will stop further processing of the ticket.
// Otherwise, processing will continue to the next activity configured to process your activity's
// ProcessItem result. If your activity is the last one to run, the ticket is discarded.
// Insights are stored in the ticket indefinitely (within the scope of the lifetime of the ticket),
// and may be retrieved by processors that follow you in the processing flow chain.
public static class SpecialRoutingTag {

  // Indicates you have finished processing the file, and no routing instructions are necessary
  public const string Default = "";

  // Indicates that a (possibly expected) fatal error occurred, and you want no other processing to be performed
  public const string Fault = "fault";

  // Indicates that an error has occurred and you want to stop processing
  public const string Error = "error";

  // Indicates you don't know how to process the file
  public const string Unknown = "unknown";
}
}
