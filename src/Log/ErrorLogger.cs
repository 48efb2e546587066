using System;
using System.IO;

namespace Gartetix.GartetixX.Log
{
  /// <summary>
  /// Appends one line a call to GartetixX.log in the temp folder; safe from several threads.
  /// </summary>
  public class ErrorLogger
  {
    private readonly object _lock = new object();
    private readonly string _fileName = Path.Combine(Path.GetTempPath(), "GartetixX.log");

    public static ErrorLogger StaticLogger { get; } = new ErrorLogger();

    public void Log(ErrorLogLevel aLevel, object aSender, string aMessage, Exception? aException)
    {
      string lSender = aSender as string ?? aSender.GetType().Name;
      string lLine = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3} {4}", DateTime.Now, aLevel, lSender, aMessage, aException);
      lock (_lock)
      {
        File.AppendAllText(_fileName, lLine.Replace(Environment.NewLine, " | ") + Environment.NewLine);
      }
    }
  }
}
