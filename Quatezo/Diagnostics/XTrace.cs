using System;
using System.Diagnostics;

namespace Quatezo.Diagnostics
{
	/// <summary>
	/// Trace writer shared by all parts of the library; writes to a given <see cref="TraceSource"/>, or else to
	/// <see cref="Trace"/>'s listeners.
	/// </summary>
	public static class XTrace
	{
		/// <summary>How much the parts write: at Warning or below an error is traced by its message alone.</summary>
		public static SourceLevels Level { get; set; } = SourceLevels.Warning;

		/// <summary>Gets whether a listener other than the default one would receive trace output.</summary>
		public static bool HasListeners()
		{
			foreach (TraceListener listener in Trace.Listeners)
			{
				if (!(listener is DefaultTraceListener))
					return true;
			}
			return false;
		}

		public static void WriteLine(string format, params object[] args)
		{
			Trace.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
		}

		public static void WriteLine(TraceSource source, object sender, TraceEventType eventType, int id, string message, string category)
		{
			string text = string.Format("[{0}] {1}: {2}", sender, eventType, message);
			if (source != null)
				source.TraceEvent(eventType, id, text);
			else
				Trace.WriteLine(text, category);
		}

		public static void WriteLine(TraceSource source, object sender, TraceEventType eventType, int id, string message, string category, byte[] data, int offset, int count)
		{
			WriteLine(source, sender, eventType, id, message + (data == null ? string.Empty : BitConverter.ToString(data, offset, count)), category);
		}

		public static void WriteLine(TraceSource source, object sender, TraceEventType eventType, string category, int id, string format, params object[] args)
		{
			WriteLine(source, sender, eventType, id, args == null || args.Length == 0 ? format : string.Format(format, args), category);
		}
	}
}
