/*
 * Keeps one TraceSwitch per component, created on first request and reused after that, plus thin
 * wrappers that write entry, exit and message lines to Trace only when the caller's condition is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace IBM.Data.Tools.Utilities.Common
{
	/// <summary>
	/// The components that keep a trace switch of their own.
	/// </summary>
	public enum VSComponent
	{
		IfxVSProvider,
		VSProvider,
		PROVIDER,
		VSCONNECTION
	}

	/// <summary>
	/// Writes to System.Diagnostics.Trace, each component gated by its own TraceSwitch.
	/// </summary>
	public static class VSTrace
	{
		/// <summary>
		/// The lock keeps two threads from both missing the key and adding the same component
		/// twice, which would make Add throw.
		/// </summary>
		private static readonly Dictionary<VSComponent, TraceSwitch> switches = new Dictionary<VSComponent, TraceSwitch>();

		public static TraceSwitch GetTraceSwitch(VSComponent component)
		{
			lock (switches)
			{
				TraceSwitch traceSwitch;
				if (!switches.TryGetValue(component, out traceSwitch))
				{
					// The switch takes the enum member's name as its display name, the name under
					// which its level can be set in configuration.
					traceSwitch = new TraceSwitch(component.ToString(), "Trace level of " + component);
					switches.Add(component, traceSwitch);
				}
				return traceSwitch;
			}
		}

		public static void SetTraceLevel(VSComponent component, TraceLevel level)
		{
			GetTraceSwitch(component).Level = level;
		}

		/// <summary>
		/// CallerMemberName fills in the calling method's name, so a trace line names its caller
		/// without the caller passing that name.
		/// </summary>
		public static void EnterIf(bool condition, [CallerMemberName] string member = "")
		{
			Trace.WriteLineIf(condition, "Enter " + member);
		}

		public static void ExitIf(bool condition, [CallerMemberName] string member = "")
		{
			Trace.WriteLineIf(condition, "Exit " + member);
		}

		public static void WriteLineIf(bool condition, string message)
		{
			Trace.WriteLineIf(condition, message);
		}
	}
}
