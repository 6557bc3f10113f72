// Stand-in for the robot controller's communication layer (Dcl): its exception type and its error and trace helpers.
using System;

namespace DRAVEVIO.Robotics
{
    /// <summary>An error reported by the controller, with the controller's HRESULT code.</summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message, int hresult) : base(message)
        {
            HResult = hresult;
        }
    }
}

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>Reports errors to standard error; only ReThrowException passes them on.</summary>
    public static class ExceptionHelp
    {
        public static void GenerateException(object source, string method, Exception ex)
        {
            Report("error", source, method, ex);
        }

        public static void HandleException(object source, string method, Exception ex)
        {
            Report("handled", source, method, ex);
        }

        public static void ReThrowException(object source, string method, Exception ex)
        {
            Report("rethrown", source, method, ex);
            GeneralException general = ex as GeneralException;
            throw general ?? new GeneralException(ex.Message, ex.HResult);
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception ex)
        {
            Report("trace", source, method, ex);
        }

        public static void TraceUnhandledSystemExceptions(object source, string method, Exception ex, string message)
        {
            Report("trace " + message, source, method, ex);
        }

        private static void Report(string kind, object source, string method, Exception ex)
        {
            string name = source as string ?? (source == null ? "" : source.GetType().Name);
            Console.Error.WriteLine("{0}: {1}.{2}: {3}: {4}", kind, name, method, ex.GetType().Name, ex.Message);
        }
    }

    /// <summary>Diagnostic trace lines, written to standard error.</summary>
    public static class NetTrace
    {
        public static void Write(string text)
        {
            Console.Error.WriteLine(text);
        }

        public static void Write(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }

    /// <summary>Process-wide state of the communication layer.</summary>
    public static class DclBase
    {
        public static bool SysFailState { get; set; }
    }
}
