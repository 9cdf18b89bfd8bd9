// Stand-in for the EvdeVio clicker receiver device library (vendor USB/HID code, not served by any registry).
// No hardware is attached: no receiver is ever found, so no plug, unplug, response or feedback event fires.
// Only the members that 006_PollingSources calls are here.
using System;
using System.Collections.Generic;

namespace EvdeVio
{
	public delegate void ReceiverHandler(Receiver receiver);
	public delegate void DeviceHandler(Device device);
	public delegate void ResponseHandler(ResponseEventArgs e);
	public delegate void FeedbackHandler(FeedbackEventArgs e);

	public static class TTDevices
	{
		/// <summary>Raised when a receiver is plugged in; never raised here.</summary>
		public static event ReceiverHandler AddedReceiver;

		public static void Initialize(object owner)
		{
		}

		/// <summary>The receivers attached now: always none.</summary>
		public static List<Receiver> GetExistingReceivers()
		{
			return new List<Receiver>();
		}

		public static void Terminate()
		{
		}
	}

	public class Device
	{
		public event DeviceHandler Removed;
	}

	public class Receiver : Device
	{
		public enum PollingModes { Off, MultipleChoice, Numeric, TextResponse }

		public event ResponseHandler Response;
		public event FeedbackHandler Feedback;

		public void StartPolling(PollMode mode)
		{
		}

		public void EndPolling()
		{
		}
	}

	public class PollMode
	{
		public Receiver.PollingModes Mode;

		public PollMode(Receiver.PollingModes mode)
		{
			Mode = mode;
		}
	}

	public class ResponseEventArgs : EventArgs
	{
		public string Response;
		public string DeviceId;
	}

	public class FeedbackEventArgs : EventArgs
	{
	}
}
