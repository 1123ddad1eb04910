using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Quatezo.Diagnostics;

namespace Quatezo.Net.Mail
{
	/// <summary>
	/// What the IMAP, POP3 and SMTP clients share behind the members their transports call back:
	/// the timeout and abort flag checked while a transport waits, the encoding of response lines,
	/// one operation at a time, and the protocol trace.
	/// </summary>
	internal sealed class MailClientSession
	{
		private readonly object owner;
		private readonly string category;
		private int busy;
		private volatile bool aborted;
		private int lastActivity;

		/// <summary>Milliseconds a transport may wait for the server; 0 or less waits without end.</summary>
		public int Timeout = 60000;

		/// <summary>The encoding of command and response lines.</summary>
		public Encoding Encoding = Encoding.UTF8;

		/// <param name="owner">The client, written as the sender of each trace line.</param>
		/// <param name="category">The trace category, e.g. "IMAP".</param>
		public MailClientSession(object owner, string category)
		{
			this.owner = owner;
			this.category = category;
		}

		/// <summary>
		/// Starts an operation: false when another one runs. Clears an earlier abort and starts
		/// the timeout.
		/// </summary>
		public bool Begin()
		{
			if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
				return false;
			aborted = false;
			Touch();
			return true;
		}

		public void End()
		{
			busy = 0;
		}

		public bool IsBusy
		{
			get { return busy != 0; }
		}

		/// <summary>Restarts the timeout; called before each wait for the server.</summary>
		public void Touch()
		{
			lastActivity = Environment.TickCount;
		}

		/// <summary>Makes the running operation stop at the transport's next check.</summary>
		public void Abort()
		{
			aborted = true;
		}

		public bool Aborted
		{
			get { return aborted; }
		}

		public bool TimedOut
		{
			get { return Timeout > 0 && unchecked(Environment.TickCount - lastActivity) > Timeout; }
		}

		public void Trace(TraceEventType eventType, string message)
		{
			if (XTrace.HasListeners())
				XTrace.WriteLine(null, owner, eventType, 0, message, category);
		}

		public void Trace(TraceEventType eventType, string message, byte[] data, int offset, int count)
		{
			if (XTrace.HasListeners())
				XTrace.WriteLine(null, owner, eventType, 0, message + Encoding.GetString(data, offset, count), category);
		}
	}
}
