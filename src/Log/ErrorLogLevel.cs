/*
 * Log entry levels; values rise from Debug (0) to Error (2).
 */
namespace Gartetix.GartetixX.Log
{
  public enum ErrorLogLevel
  {
    Debug,
    Friend,
    Error
  }
}
