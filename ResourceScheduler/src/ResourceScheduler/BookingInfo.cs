using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ResourceScheduler
{

	#region BookingInfo

	/// <summary>
	/// Information about a booking that is pending to be shown as a hint.
	/// </summary>
	[ComVisible(true)]
	[Guid("CA57A0DC-3D31-46C8-BE94-1A14AF789FE7")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IBookingInfo))]
	public sealed class BookingInfo : IBookingInfo
	{
		/// <summary>
		/// The booking's text key.
		/// </summary>
		public string TextKey { get; private set; } 

		/// <summary>
		/// The booking's long key.
		/// </summary>
		public object LongKey { get; private set; }

		/// <summary>
		/// The booking's GUID key.
		/// </summary>
		public string GuidKey { get; private set; }
				
		/// <summary>
		/// The booked resource's ID.
		/// </summary>
		public string ResourceId { get; private set; }
		
		/// <summary>
		/// The booked resource's display text.
		/// </summary>
		public string ResourceText { get; private set; }
	
		/// <summary>
		/// The booking's start date and time.
		/// </summary>
		public DateTime Start { get; private set; }
		
		/// <summary>
		/// The booking's end date and time.
		/// </summary>
		public DateTime End { get; private set; }
		
		/// <summary>
		/// The booking's display text.
		/// </summary>
		public string Text { get; private set; }


		/// <summary>
		/// Snapshots the booking when it is built, and every setter is private. Later changes to
		/// the booking are not reflected here.
		/// </summary>
		internal BookingInfo(Booking b, string resourceText)
		{
			// A null text key is stored as an empty string, so COM clients never see null here.
			// The other keys and texts are copied as they come.
			this.TextKey = b.TextKey ?? "";
			this.LongKey = b.LongKey;
			// A missing GUID becomes an empty string rather than null. A present one uses the "D"
			// format: 32 hex digits in hyphenated groups, with no braces.
			this.GuidKey = b.GuidKey.HasValue ? b.GuidKey.Value.ToString("D") : "";
			this.ResourceId = b.ResourceId;
			this.ResourceText = resourceText;
			this.Start = b.Start;
			this.End = b.End;
			this.Text = b.Text;
		}

	}

	#endregion

	#region BookingHint

	/// <summary>
	/// An object that has information about the hint to show.
	/// </summary>
	[ComVisible(true)]
	[Guid("B82C7738-42F8-4239-97EA-A13B6A573C25")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IBookingHint))]
	public sealed class BookingHint : IBookingHint
	{
		/// <summary>
		/// The booking that shows the hint.
		/// </summary>
		public BookingInfo Booking { get; private set; }
	
		/// <summary>
		/// When you set its value, the text is shown to the user as a hint.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Whether to cancel the hint.
		/// </summary>
		public bool Cancel { get; set; }

		internal BookingHint(BookingInfo booking)
		{
			this.Booking = booking;
			// Prefilled as booking text, resource text, "From: ..." and "To: ..." on four lines
			// joined by Environment.NewLine. Start and end use the fixed pattern "dd-MM-yyyy
			// HH:mm", so 5 March 2024 at 14:07 shows as "05-03-2024 14:07" whatever the user's
			// culture. A null booking text or resource text just leaves its line empty.
			this.Text = booking.Text + Environment.NewLine + booking.ResourceText +
						Environment.NewLine + "From: " + booking.Start.ToString("dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture) +
						Environment.NewLine + "To: " + booking.End.ToString("dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);
		}

	}


	#endregion

}
