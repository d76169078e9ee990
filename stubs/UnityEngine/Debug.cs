// Stand-in for UnityEngine.Debug (the engine cannot be had here): log calls become host lines "Log: ...", "Warning: ...", "Error: ...".
namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { StandIn.Host.Print("Log: " + message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { StandIn.Host.Print("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { StandIn.Host.Print("Error: " + message); }
	}
}
