namespace TORRADOR.Readers
{
  /// <summary>
  /// Result of every reader call. The values are shared with the native library, so the order
  /// must not change; the native side counts more codes than are named here.
  /// </summary>
  public enum ErrorCode : int
  {
    NO_ERROR_OCCURRED = 0,
    UNKNOWN_ERROR_OCCURRED = 1,
    ERROR_STRING_BUFFER_TOO_SMALL = 2,
    ERROR_MISMATCH_IN_AN_ENUM = 3
  }
}
