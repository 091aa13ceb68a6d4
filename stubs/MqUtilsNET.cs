// Stand-in for MqUtilsNET (Census's utilities): the event log, which writes each entry as one line to standard output.
using System;

namespace MqUtilsNET
{
	public static class MqEventLog
	{
		public enum EventLogLevel
		{
			Production,
			LogFile,
			LogFileError,
			VNDetails2,
			VNDetailsRaw,
			Maximum
		}

		public static void LogInformation(string sMessage, EventLogLevel level = EventLogLevel.Production)
		{
			Write(level.ToString(), sMessage);
		}

		public static void LogWarning(string sMessage)
		{
			Write("Warning", sMessage);
		}

		public static void LogError(Exception ex)
		{
			Write("Error", ex.GetType().Name + ": " + ex.Message);
		}

		private static void Write(string sKind, string sMessage)
		{
			Console.WriteLine(sKind + ": " + sMessage.Replace('\n', ' '));
		}
	}
}
