/*
 * Filter, event and worker types. EvtFilterArgs carries filter choices, EventFilter holds them as
 * a property, EventItem holds one event's text fields, and WorkThreadWrapper announces finished
 * extraction through EventExtractOver.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace ExpressNotify
{
	// The event viewer classes MainForm names. Nothing wires the handlers that reach them
	// (see README), so each has only the members MainForm uses.

	//The callback for re-loading UI text
	public delegate void ReloadUITextCallback();

	/// <summary>
	/// Each end of the date range has separate date and time fields and a flag saying whether that
	/// end applies.
	/// </summary>
	public class EvtFilterArgs
	{
		public bool ApplicationSelected;
		public bool UserSelected;
		public bool InformationSelected;
		public bool WarningSelected;
		public bool ErrorSelected;
		public bool ServiceSelected;
		public bool DriverSelected;
		public bool DisksSelected;
		public bool GroupSelected;
		public bool FromDateSelected;
		public bool ToDateSelected;
		public string Description;
		public DateTime FromDate;
		public DateTime FromTime;
		public DateTime ToDate;
		public DateTime ToTime;
	}

	public class EventFilter : System.Windows.Forms.Form
	{
		private EvtFilterArgs filterArgs;

		public EvtFilterArgs FilterArgs
		{
			get { return filterArgs; }
			set { filterArgs = value; }
		}
	}

	public class EventItem
	{
		public string Date;
		public string Time;
		public string Description;
		public string EventType;
	}

	public class WorkThreadWrapper
	{
		public delegate void EventExtractOverHandler(object sender, object args);
		public event EventExtractOverHandler EventExtractOver;

		private EvtFilterArgs filterArgs;
		private ArrayList events = new ArrayList();

		public bool Connected
		{
			// Always false; ErrorNO likewise always returns 0.
			get { return false; }
		}

		public int ErrorNO
		{
			get { return 0; }
		}

		public ArrayList Events
		{
			get { return events; }
		}

		public void SetEventFilter(EvtFilterArgs args)
		{
			filterArgs = args;
		}

		/// <summary>
		/// Raises EventExtractOver on the calling thread with the filter last passed to
		/// SetEventFilter, or null if none was set. This class never adds to Events.
		/// </summary>
		public void BeginToGetEventList()
		{
			if (EventExtractOver != null)
				EventExtractOver(this, filterArgs);
		}
	}

	public class NotifyUtility
	{
		public static void DbgOutput(string s)
		{
			System.Diagnostics.Debug.WriteLine(s);
		}
	}
}
