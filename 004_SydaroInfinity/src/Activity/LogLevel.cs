namespace Sydaro.Infinity.Activity {
// This enumeration indicates log levels. Try not to log things as Verbose or
// Debug because these generate a lot of file I/O and may significantly slow down
// processing for those processors that have it enabled.
public enum LogLevel {
  /// <summary>
  /// Ordered from least to most output, so a level can be compared numerically against the current
  /// setting.
  /// </summary>
  None,
  Error,
  Warning,
  Info,
  Debug,
  Verbose
}
}
