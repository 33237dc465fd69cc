/*
 * Parses date strings, converts values to UTC or Pacific time, and formats durations and
 * month-year labels. GetDateTimeFromString strips an optional zone word, parses with a cached
 * en-US culture and passes the result to ConvertToUniversalTime, which resolves unspecified values
 * through defaultZone. Parse failures and caught exceptions become the DefaultTime fallback from
 * GetDefaultTime. A lazily created PacificTimeZone is shared by the conversions, and Constants
 * drives GetTimeString.
 */
using System;
using System.Globalization;

public static class TimeUtils
{
	private static IFormatProvider english; 
	private static PacificTimeZone pacificTime;
	
	/// <summary>
	/// A null time throws inside the try and so returns the DefaultTime fallback, as does any
	/// string that does not parse.
	/// </summary>
	public static DateTime GetDateTimeFromString(string time, DefaultTimeZone defaultZone = DefaultTimeZone.Pacific, DefaultTime defaultTime = DefaultTime.Min)
	{
	    try
	    {
		    // Only the last space-separated word is checked as a zone word, and only by its first
		    // letter: 'P' not followed by 'M' means Pacific, 'L' means local, and 'U' means UTC.
		    int spaceIndex = time.LastIndexOf(' ');
		    if (spaceIndex != -1 && spaceIndex != time.Length - 1)
		    {
            	char c = char.ToUpper(time[spaceIndex+1]);
				if (c == 'P')
				{
				    // 'PM' is the afternoon marker and stays in the string: '10:00 PST' becomes
				    // '10:00' with Pacific, while '10:00 PM' is left alone and keeps the caller's
				    // zone.
				    c = spaceIndex == time.Length - 2 ? '\0' : char.ToUpper(time[spaceIndex + 2]);
				    if (c != 'M')
				    {
		                defaultZone = DefaultTimeZone.Pacific;
                        time = time.Substring(0, spaceIndex);
			        }
               }
				else if (c == 'L')
				{
		            defaultZone = DefaultTimeZone.Local;
                    time = time.Substring(0, spaceIndex);
				}
				else if (c == 'U')
				{
                    // '10:00 UTC' becomes '10:00 Z', so the parse yields a UTC value and
                    // defaultZone is not consulted.
                    time = time.Substring(0, spaceIndex+1) + "Z";
				}
            }
			
		    if(english == null)
	        {
		        english = new CultureInfo("en-US", true);
	        }
			
		    DateTime value;
		    // With AdjustToUniversal, a string that carries no zone parses as Unspecified, and
		    // ConvertToUniversalTime then resolves it from defaultZone.
		    if(!DateTime.TryParse(time, english, DateTimeStyles.AdjustToUniversal, out value))
		    {
		    	return GetDefaultTime(defaultTime);
			}
			return ConvertToUniversalTime(value, defaultZone, defaultTime);
		}
		catch(System.Exception ex)
		{
			return GetDefaultTime(defaultTime);
		}
	}
	
	/// <summary>
	/// Same as the overload above with the last two parameters swapped, so a caller can pass only a
	/// DefaultTime.
	/// </summary>
	public static DateTime GetDateTimeFromString(string time, DefaultTime defaultTime, DefaultTimeZone defaultZone = DefaultTimeZone.Pacific)
	{
		return GetDateTimeFromString(time, defaultZone, defaultTime);
	}
	
	public static int CompareTimes(DateTime a, DateTime b)
	{
		// Values of the same kind are compared as they are; otherwise both go to UTC, where
		// ToUniversalTime treats an Unspecified value as local.
		if(a.Kind != b.Kind)
		{
			a = a.ToUniversalTime();
			b = b.ToUniversalTime();
		}
		return a.CompareTo(b);
	}
	
	public static TimeSpan SubtractTimes(DateTime a, DateTime b)
	{
		if(a.Kind != b.Kind)
		{
			a = a.ToUniversalTime();
			b = b.ToUniversalTime();
		}
		return a - b;
	}
	
	public static DateTime ConvertToUniversalTime(DateTime time, DefaultTimeZone defaultZone = DefaultTimeZone.Pacific, DefaultTime defaultTime = DefaultTime.Min)
	{
		try
		{
			// Only Unspecified values use defaultZone. Local values are converted with the
			// machine's zone, and Utc values pass through unchanged.
			if(time.Kind == DateTimeKind.Unspecified)
			{
				switch(defaultZone)
				{
				case DefaultTimeZone.UTC:
					return DateTime.SpecifyKind(time, DateTimeKind.Utc);
				case DefaultTimeZone.Pacific:
					if(pacificTime == null)
					{
						pacificTime = new PacificTimeZone();
					}
					// An unspecified 10:00 inside the daylight period gets offset -7 hours and
					// becomes 17:00 UTC.
					return pacificTime.ToUniversalTime(time);
				case DefaultTimeZone.Local:
					return DateTime.SpecifyKind(time, DateTimeKind.Local).ToUniversalTime();	
				default:
					return DateTime.SpecifyKind(time, DateTimeKind.Utc);
				}
			}
			return time.ToUniversalTime();
		}
		catch(Exception ex)
		{
			return GetDefaultTime(defaultTime);
		}
	}
	
	public static DateTime ConvertToUniversalTime(DateTime time, DefaultTime defaultTime, DefaultTimeZone defaultZone = DefaultTimeZone.Pacific)
	{
		return ConvertToUniversalTime(time, defaultZone, defaultTime);
	}
	
	/// <summary>
	/// Treats an Unspecified input as UTC by default, converts it to UTC and then to Pacific time.
	/// </summary>
	public static DateTime ConvertToPacificTime(DateTime time, DefaultTimeZone defaultZone = DefaultTimeZone.UTC, DefaultTime defaultTime = DefaultTime.Min)
	{
		if(pacificTime == null)
		{
			pacificTime = new PacificTimeZone();
		}
		return pacificTime.ToLocalTime(ConvertToUniversalTime(time, defaultZone, defaultTime));
	}	
	
	private static DateTime GetDefaultTime(DefaultTime defaultTime)
	{
		switch(defaultTime)
		{
		case DefaultTime.Max:
			return DateTime.MaxValue;
		case DefaultTime.Now:
			return CurrentTime.Now();
		default:
			return DateTime.MinValue;
		}
	}
	
	public static string GetTimeString(TimeSpan time)
	{
		int days = time.Days;
		int hours = time.Hours;
		int minutes = time.Minutes;
		int seconds = time.Seconds;
		
		// Simple modes print only the largest nonzero unit among the span's components: 3 days 5
		// hours gives '3 days', and a zero span gives '0 sec' with the fallback texts.
		if(Constants.mode == Constants.DisplayMode.Simple || 
			(Constants.mode == Constants.DisplayMode.SimpleAbove1Day && days >= 1) ||
			(Constants.mode == Constants.DisplayMode.SimpleAbove1Hour && hours >= 1))
		{
			if(days > 1)
			{
				return string.Format(Text.Inst.TranslateWithFallback("xdays", "{0} days"), days);
			}
			if(days == 1)
			{
				return Text.Inst.TranslateWithFallback("1day", "1 day");
			}
			if(hours > 1)
			{
				return string.Format(Text.Inst.TranslateWithFallback("xhours", "{0} hr"), hours);
			}
			if(hours == 1)
			{
				return Text.Inst.TranslateWithFallback("1hour", "1 hr");
			}
			if(minutes > 1)
			{
				return string.Format(Text.Inst.TranslateWithFallback("xminutes", "{0} min"), minutes);
			}
			if(minutes == 1)
			{
				return Text.Inst.TranslateWithFallback("1minute", "1 min");
			}
			if(seconds == 1)
			{
				return Text.Inst.TranslateWithFallback("1second", "1 sec");
			}
			return string.Format(Text.Inst.TranslateWithFallback("xseconds", "{0} sec"), seconds);
		}
		
	    System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// With the default 4 sections, 1 day 2 hours 5 minutes 7 seconds gives '1d 2:05:07', and 5
		// minutes 7 seconds gives '5:07'.
		int maxTimeSections = Constants.maxTimeSections;
		if(maxTimeSections > 3)
		{
			if(days  > 0)
			{
				sb.Append(days);
				sb.Append(Text.Inst.TranslateWithFallback("daysuffix", "d"));
				sb.Append(" ");
			}
		}
		else
		{
			// Fewer sections fold each dropped unit into the next one: with 3 sections the same
			// span shows '26:05:07'.
			hours += 24 * days;
		}
		
		bool showZero = false;
		if(maxTimeSections > 2)
		{
			if(hours  > 0)
			{
				sb.Append(hours);
				sb.Append(":");
				showZero = true;
			}
		}
		else
		{
			minutes += 60 * hours;
		}
		
		if(maxTimeSections > 1)
		{
			// Minutes are zero-padded only after an hours part, so leading minutes stay unpadded.
			if(minutes < 10 && showZero)
			{
				sb.Append("0");
			}
				
			sb.Append(minutes);
			sb.Append(":");
		}
		else
		{
			seconds += 60 * minutes;
		}
			
		if(maxTimeSections > 0)
		{
			if(seconds < 10)
			{
				sb.Append("0");
			}
			sb.Append(seconds);
		}
		
		return sb.ToString();
	}
	

	/// <summary>
	/// Workaround for Unity not exposing appropriate culture settings to drive date format strings
	/// otherwise we get 12 blank strings for our abbreviated months, making this feature impossible.
	/// </summary>
	public static string GetAbbreviatedMonthYear(DateTime dateTime)
	{
		DateTime time = dateTime;
		// CreateSpecificCulture returns a new culture whose format info can be changed without
		// touching other cultures.
		CultureInfo customCI = CultureInfo.CreateSpecificCulture("en-US");
		System.Globalization.DateTimeFormatInfo df = customCI.DateTimeFormat;
		// DateTimeFormatInfo needs 13 month entries, the last for a thirteenth month, hence the
		// trailing empty string.
		df.AbbreviatedMonthNames = new string[] {
			Text.Inst.TranslateIfContains("3_letter_abbr_january"),
			Text.Inst.TranslateIfContains("3_letter_abbr_february"),
			Text.Inst.TranslateIfContains("3_letter_abbr_march"),
			Text.Inst.TranslateIfContains("3_letter_abbr_april"),
			Text.Inst.TranslateIfContains("3_letter_abbr_may"),
			Text.Inst.TranslateIfContains("3_letter_abbr_june"),
			Text.Inst.TranslateIfContains("3_letter_abbr_july"),
			Text.Inst.TranslateIfContains("3_letter_abbr_august"),
			Text.Inst.TranslateIfContains("3_letter_abbr_september"),
			Text.Inst.TranslateIfContains("3_letter_abbr_october"),
			Text.Inst.TranslateIfContains("3_letter_abbr_november"),
			Text.Inst.TranslateIfContains("3_letter_abbr_december"),
			string.Empty
		};
		// The genitive names get the same array, so either form the formatter picks comes out
		// translated.
		df.AbbreviatedMonthGenitiveNames = df.AbbreviatedMonthNames;
		return time.ToString("MMM yyyy", df);
	}
	
	public enum DefaultTime
	{
		Min,
		Max,
		Now
	}
	
	public enum DefaultTimeZone
	{
		Pacific,
		UTC,
		Local
	}
	
	/// <summary>
	/// Fixed Pacific rules: a -8 hour standard offset plus one daylight hour between the switch
	/// dates GetDayOfWeek picks, applied alike to every year.
	/// </summary>
	private class PacificTimeZone : TimeZone 
	{		
		public PacificTimeZone()
			: base()
		{
		}

		public override string StandardName { get { return "Pacific Standard Time"; } }
		public override string DaylightName { get { return "Pacific Daylight Time"; } }

		public override TimeSpan GetUtcOffset(DateTime time)
		{
			// CalculateUtcOffset yields one hour or zero, so the result is -7 hours in daylight
			// time and -8 hours otherwise.
			return new TimeSpan(CalculateUtcOffset(time, GetDaylightChanges(time.Year)).Ticks - (8 * TimeSpan.TicksPerHour));
		}
		
		public override DaylightTime GetDaylightChanges (int year)
		{
			if (year < 1 || year > 9999) {
				throw new System.ArgumentOutOfRangeException ("year");
			}

			return new DaylightTime (
				GetDayOfWeek(year, 3, 2), // Second Sunday in March
				GetDayOfWeek(year, 11, 1), // First Sunday in November
				new TimeSpan (1, 0, 0));
		}

		/// <summary>
		/// Finds the week-th Sunday at 02:00. If the 1st is a Wednesday, -3 + 7 = 4 days reach the
		/// first Sunday, and week 2 adds 7 more, giving the 12th.
		/// </summary>
		private static DateTime GetDayOfWeek(int year, int month, int week)
		{
			// Unspecified kind means time could be Pacific time or Utc time,
			// TimeZone treats it as Local
			DateTime dateTime = new DateTime(year, month, 1, 2, 0, 0, 0, DateTimeKind.Local);
			int startDayOfWeek = -(int)dateTime.DayOfWeek;
			if (startDayOfWeek < 0) {
				startDayOfWeek += 7;
			}
			startDayOfWeek += 7 * (week - 1);
			if (startDayOfWeek > 0) {
				dateTime = dateTime.AddDays (startDayOfWeek);
			}
			return dateTime;
		}

		private static TimeSpan CalculateUtcOffset (DateTime time, DaylightTime daylightTimes)
		{
			TimeSpan dstDelta = daylightTimes.Delta;
			// Daylight begins at 03:00, one hour after the 02:00 switch point, so times in the
			// skipped hour keep the standard offset.
			DateTime begin = daylightTimes.Start + dstDelta;
			DateTime end = daylightTimes.End;

			// Within start and end (Dst is active)
			if (time >= begin && time < end) {
				// From 01:00 to 02:00 on the end day the hour occurs twice, and it is read as
				// standard time.
				if (time >= end - dstDelta || time == end) {  // ambiguous hour at end of DST
					return TimeSpan.Zero;
				}
			    else {
					return dstDelta;
				}
			}
			return TimeSpan.Zero;
		}
	}
	
	/// <summary>
	/// Fixed settings for GetTimeString: four sections in Sections mode.
	/// </summary>
	private static class Constants
	{
		public static int maxTimeSections = 4;
		public static DisplayMode mode = DisplayMode.Sections;
		public enum DisplayMode
		{
			Simple,
			SimpleAbove1Day,
			SimpleAbove1Hour,
			Sections
		}
	}
}
