using System;
using System.Diagnostics;
using Tr = IBM.XMS.Util.Tr;
using System.IO;

namespace IBM.XMS.Util
{
   /// <summary>
   /// General Utility class containing different service methods
   /// </summary>
   public class SupportClass 
   {
		/*
		 * ------ Wrapper for array object -------
		 */

		/// <summary>
		/// Converts a sbyte array to a byte array
		/// </summary>
		/// <param name="sbyteArray">Array to be converted</param>
		/// <returns>The new array</returns>
		public static byte[] ToByteArray(sbyte[] sbyteArray)
		{
			byte[] byteArray = new byte[sbyteArray.Length];
			for(int index=0; index < sbyteArray.Length; index++)
				byteArray[index] = (byte) sbyteArray[index];
			return byteArray;
		}

		/*
		 * ------ Wrapper for shift operations. -------
		 */

		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static int URShift(int number, int bits)
		{
			if (number >= 0)
				return number >> bits;
			// 2 << ~bits equals 1 << (32 - bits) because shift counts are masked to five bits.
			// This adds back the high bits that sign extension filled. For example, -8 shifted by
			// 1 gives -4 + 2^31 = 0x7FFFFFFC. With bits equal to 0 the added term overflows to
			// zero, so the result is still correct.
			return (number >> bits) + (2 << ~bits);
		}

		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static int URShift(int number, long bits)
		{
			return URShift(number, (int)bits);
		}
		
		
		/// <summary>
		/// Performs an unsigned bitwise right shift with the specified number
		/// </summary>
		/// <param name="number">Number to operate on</param>
		/// <param name="bits">Ammount of bits to shift</param>
		/// <returns>The resulting number from the shift operation</returns>
		public static long URShift(long number, int bits)
		{
			if (number >= 0)
				return number >> bits;
			// This is the long form of the same correction. 2L << ~bits equals 1L << (64 - bits)
			// because shift counts are masked to six bits.
			return (number >> bits) + (2L << ~bits);
		}
 
 		/// <summary>
 		/// Performs an unsigned bitwise right shift with the specified number
 		/// </summary>
 		/// <param name="number">Number to operate on</param>
 		/// <param name="bits">Ammount of bits to shift</param>
 		/// <returns>The resulting number from the shift operation</returns>
 		public static long URShift(long number, long bits)
		{
			return URShift(number, (int)bits);
		}
 
		/*******************************/
		/// <summary>
		/// Returns the next pseudorandom Long from the Random object's seed
		/// </summary>
		/// <param name="random">Random object used to obtain the pseudorandom number</param>
		/// <returns>The next pseudorandom Long from the Random object's seed</returns>
		public static long NextLong(System.Random random) 
		{
			// This is a workaround to avoid System.Int64 instances because they are
			// not fully supported by the Mono 0.28 CLR implementation.
			// The code below should work on Mono 0.28x and all Microsft .Net Players
			long longValue = (long)random.Next();
			// random.Next() is in [0, int.MaxValue), so both halves are non-negative and the high
			// half fills bits 32 to 62.
			longValue = (longValue << 32) + random.Next();
			// Next(-1, 1) returns -1 or 0, so the sign is flipped with roughly even odds.
			if (random.Next(-1, 1) < 0)
				return -(longValue);
			return longValue;
		}

		/// <summary>
		/// Returns the next pseudorandom number between the specified range from the Random object's seed
		/// </summary>
		/// <param name="random">Random object used to obtain the pseudorandom number</param>
		/// <param name="min">Minimun value</param>
		/// <param name="max">Maximun value</param>
		/// <returns>The next pseudorandom Long number from the Random object's seed</returns>
		public static long NextLong(Random random, long min, long max)
		{
			// The first argument becomes the parameter name, so the exception reports min's value
			// as the name.
			if (min > max)
				throw new ArgumentOutOfRangeException(min.ToString(), min, "min > max)");

			// if they are the same then return either one
			if (min == max)
				return min;

			// The range is taken as inclusive of max. This can overflow when min and max are far
			// apart, for example long.MinValue and long.MaxValue.
			long diff = max - min;
			// This part is workaround to avoid the System.Int64 instances because they are

			// not fully implemented in Mono 0.2x CLR implementation.
			long returnValue = (long) random.Next();
			returnValue = (returnValue << 32) + random.Next();

			// The value built from two Next() calls is never negative, so this branch never
			// changes it.
			if (returnValue < 0)
			{
				returnValue = -returnValue;
			} 
			// The modulo reduction only happens above diff, so a draw exactly equal to diff
			// survives and returns max. The reduced values are not uniformly spread.
			if (returnValue > diff)
			{
				returnValue %= diff;
			}
			returnValue += min;
			return returnValue;
		}

		/*
		 * ------ Wrappers for exception handling methods -------
		 */

		/// <summary>
		/// Writes the exception stack trace to the received stream
		/// </summary>
		/// <param name="throwable">Exception to obtain information from</param>
		/// <param name="stream">Output sream used to write to</param>
		public static void WriteStackTrace(Exception throwable, TextWriter stream)
		{
			stream.Write(throwable.StackTrace);
			stream.Flush();
		}

		/*
		 * ------ Wrappers for date/time FormatDateTime method. -------
		 */

		/// <summary>
		/// Formats a DateTime value depending on the Style, DateFormat, and Culture settings of the class instance.
		/// </summary>
		/// <param name="format">The DateTimeFormatInfo used to format the value</param>
		/// <param name="date">DateTime value to be formatted</param>
		/// <returns>A DateTime formatted value</returns>
		public static String FormatDateTime(System.Globalization.DateTimeFormatInfo format, System.DateTime date)
		{
			// Use the current DateTimeFormat instance in DateTimeFormatManager if exists to return the corresponding time pattern
			String timePattern = DateTimeFormatManager.manager.GetTimeFormatPattern(format);
			// Use the current DateTimeFormat instance in DateTimeFormatManager if exists to return the corresponding date pattern
			String datePattern = DateTimeFormatManager.manager.GetDateFormatPattern(format);
			// Formats as the date pattern, a space, then the time pattern. If either pattern is
			// set to empty, a leading or trailing space remains.
			return date.ToString(datePattern + " " + timePattern, format);
		}

		/// <summary>
		/// Gets a DateTimeFormatInfo instance with an especified culture, date, and time style.
		/// </summary>
		/// <param name="dateStyle">The establish style</param>
		/// <param name="timeStyle">The establish style</param>
		/// <param name="culture">The establish culture</param>
		/// 
		/// <returns>A DateTimeformatInfo instance</returns>
		public static System.Globalization.DateTimeFormatInfo GetDateTimeFormatInstance(int dateStyle, int timeStyle, System.Globalization.CultureInfo culture) 
		{
		    // Gets the culture DateTimeFormatInfo object variable
			System.Globalization.DateTimeFormatInfo format = culture.DateTimeFormat;

			// if the dateStyle or timeStyle are set to DEFAULT ( -1 ) 
			// the DateTimeFormat is using the current pattern but if setPattern is called
			// the DateTimeFormatForInstance clones the current format instance, removes
			// the current pattern in the Hashtable and adds a entry with the culture
			// as a key and the clone instance as the object with the new pattern.
			switch (timeStyle) 
			{
				// The style numbers follow the Java DateFormat styles: 3 short, 2 medium, 1 long,
				// 0 full, and -1 as set here. Any other value leaves the stored pattern untouched.
				case 3:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm tt");
					break;
				case 2:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm:ss tt");
					break;
				case 1:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm:ss tt zzz");
					break;
				case 0:
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "h:mm:ss 'o clock' tt zzz");
					break;
				case ( -1):
					DateTimeFormatManager.manager.SetTimeFormatPattern(format, "");
					break;
			}
		                                                     
			switch (dateStyle) 
			{
				case 3:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "M/dd/yy");
					break;
				case 2:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "d-MMM-yy");
					break;
				case 1:
					// In "dd%," the % mark makes the following comma a literal in the .NET
					// pattern; "yyy" prints at least three year digits.
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "MMMM dd%, yyy");
					break;
				case 0:
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "dddd, MMMM dd%, yyy");
					break;
				case ( -1):
					DateTimeFormatManager.manager.SetDateFormatPattern(format, "");
					break;
			}
			// The patterns are stored against this DateTimeFormatInfo object in a process-wide
			// table. Every caller that gets the same culture's DateTimeFormat shares and
			// overwrites them.
			return format;
		}

		/// <summary>
		/// A Manager class for Calendar. This class provides a mechanism to modify Calendar.
		/// </summary>
		public class CalendarManager 
		{
			/// <summary>
			/// Year constant
			/// </summary>
			public const int YEAR = 0;

			/// <summary>
			/// Month constant
			/// </summary>
			public const int MONTH = 1;

			/// <summary>
			/// Date constant
			/// </summary>
			public const int DATE  = 2;

			/// <summary>
			/// Hours constant
			/// </summary>
			public const int HOUR  = 3;
			/// <summary>
			/// Field numbering for the Set and Get methods below. These numbers are local to this
			/// class and do not match Java Calendar constants.
			/// </summary>
			public const int MINUTE = 4;
			public const int SECOND = 5;
			public const int MILLISECOND = 6;
		
			/// <summary>
			/// A hashtable to manage the several calendar instances
			/// </summary>
			public static CalendarHashTable manager = new CalendarHashTable();

			/// <summary>
			/// HashTable containing instances of Calendar, DateTime and DateTimeFormatInfo
			/// </summary>
			public class CalendarHashTable : System.Collections.Hashtable
			{
				/// <summary>
				/// Returns the DateTime for the calendar instance
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <returns>The current DateTime</returns>
				public System.DateTime GetDateTime(System.Globalization.Calendar calendar) 
				{
					if (this[calendar] != null) 
					{
						return ((CalendarProperties)this[calendar]).dateTime;
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						calendarProperties.dateTime = DateTime.Now;
						
						this.Add(calendar, calendarProperties);
						// The recursion ends after one level because the entry now exists.
						return GetDateTime(calendar);
					}
				}

				/// <summary>
				/// Sets and updates the DateTime for a Calendar instance
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="date">The new DateTime instance</param>
				public void SetDateTime(System.Globalization.Calendar calendar, System.DateTime date)
				{
					if (this[calendar] != null)
					{
						((CalendarProperties)this[calendar]).dateTime = date;
					}
					else
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						calendarProperties.dateTime = date;
						this.Add(calendar, calendarProperties);
					}       
				}       

				/// <summary>
				/// Sets the given date field to the specified value for a calendar
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="field">The date time field</param>
				/// <param name="fieldValue">The value to set</param>                   
				public void Set(System.Globalization.Calendar calendar, int field, int fieldValue) 
				{
					DateTime newDate;
					if (this[calendar] != null) 
					{                               
						newDate = ((CalendarProperties)this[calendar]).dateTime;
						switch (field) 
						{
							case DATE:
								// Each field is set by adding the difference from its current
								// value. An out-of-range value, such as day 40, rolls over into
								// the following month instead of failing.
								newDate = newDate.AddDays(fieldValue - newDate.Day);
								break;
							case HOUR:
								newDate = newDate.AddHours(fieldValue - newDate.Hour);
								break;
							case MILLISECOND:
								newDate = newDate.AddMilliseconds(fieldValue - newDate.Millisecond);
								break;
							case MINUTE:
								newDate = newDate.AddMinutes(fieldValue - newDate.Minute);
								break;
							case MONTH:
								// MONTH is zero-based as in Java, so 0 is January. For example, if
								// the current month is March (3) and fieldValue is 0, this adds -2
								// months.
								newDate = newDate.AddMonths(fieldValue - (newDate.Month - 1));
								break;
							case SECOND:
								newDate = newDate.AddSeconds(fieldValue - newDate.Second);
								break;
							case YEAR:
								newDate = newDate.AddYears(fieldValue - newDate.Year);
								break;
						}
						((CalendarProperties)this[calendar]).dateTime = newDate;
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						calendarProperties.dateTime = System.DateTime.Now;
						
						this.Add(calendar, calendarProperties);
						// The date starts from DateTime.Now, so fields that were not set keep the
						// current time's values.
						Set(calendar, field, fieldValue);
					}
				}

				/// <summary>
				/// Sets a date given the year, the month and the day
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="year">The value to be set to the YEAR field</param>
				/// <param name="month">The value to be set to the MONTH field</param>
				/// <param name="day">The value to be set to the DATE field</param>
				public void Set(System.Globalization.Calendar calendar, int year, int month, int day)
				{
					if (this[calendar] != null) 
					{
						// The existing entry's time-of-day and later fields are kept, and applying
						// the day after the month can roll over. Setting month 1 with day 31 on an
						// existing date gives early March.
						Set(calendar, YEAR, year);
						Set(calendar, MONTH, month);
						Set(calendar, DATE, day);
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						// A new entry converts the zero-based month with +1, and DateTime's own
						// range checks apply. For example, day 31 of month 1 (February) throws
						// here.
						calendarProperties.dateTime = new System.DateTime(year, month + 1, day);
						
						this.Add(calendar, calendarProperties);
					}
				}

				/// <summary>
				/// Sets a date given the year, the month and the day
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="year">The value to be set to the YEAR field</param>
				/// <param name="month">The value to be set to the MONTH field</param>
				/// <param name="day">The value to be set to the DATE field</param>
				/// <param name="hour">The value to be set to the HOUR field</param>
				/// <param name="minute">The value to be set to the MINUTE field</param>
				public void Set(System.Globalization.Calendar calendar, int year, int month, int day, int hour, int minute)
				{
					if (this[calendar] != null) 
					{
						Set(calendar, YEAR, year);
						Set(calendar, MONTH, month);
						Set(calendar, DATE, day);
						Set(calendar, HOUR, hour);
						Set(calendar, MINUTE, minute);
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						// When the calendar has no entry yet, the time is built directly; a new
						// entry gets zero seconds.
						calendarProperties.dateTime = new System.DateTime(year, month + 1, day, hour, minute, 0);
						
						this.Add(calendar, calendarProperties);
					}
				}

				/// <summary>
				/// Sets a date given the year, the month and the day
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="year">The value to be set to the YEAR field</param>
				/// <param name="month">The value to be set to the MONTH field</param>
				/// <param name="day">The value to be set to the DATE field</param>
				/// <param name="hour">The value to be set to the HOUR field</param>
				/// <param name="minute">The value to be set to the MINUTE field</param>
				/// <param name="second">The value to be set to the SECOND field</param>
				public void Set(System.Globalization.Calendar calendar, int year, int month, int day, int hour, int minute, int second)
				{
					if (this[calendar] != null) 
					{
						Set(calendar, YEAR, year);
						Set(calendar, MONTH, month);
						Set(calendar, DATE, day);
						Set(calendar, HOUR, hour);
						Set(calendar, MINUTE, minute);
						Set(calendar, SECOND, second);
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						calendarProperties.dateTime =  new System.DateTime(year, month + 1, day, hour, minute, second);
						
						this.Add(calendar, calendarProperties);
					}
				}

				/// <summary>
				/// Returns the value of the given calendar field
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="field">The field value to get</param>
				/// <returns>The value of the calendar field</returns>
				public int Get(System.Globalization.Calendar calendar, int field) 
				{
					if (this[calendar] != null) 
					{
						switch (field) 
						{
							case DATE:
								return ((CalendarProperties)this[calendar]).dateTime.Day;
							case HOUR:
								return ((CalendarProperties)this[calendar]).dateTime.Hour;
							case MILLISECOND:
								return ((CalendarProperties)this[calendar]).dateTime.Millisecond;
							case MINUTE:
								return ((CalendarProperties)this[calendar]).dateTime.Minute;
							case MONTH:
								// This converts back to a zero-based month, matching Set.
								return ((CalendarProperties)this[calendar]).dateTime.Month - 1;
							case SECOND:
								return ((CalendarProperties)this[calendar]).dateTime.Second;
							case YEAR:
								return ((CalendarProperties)this[calendar]).dateTime.Year;
							default:
								// An unknown field returns 0 instead of throwing.
								return 0;
						}
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						calendarProperties.dateTime = System.DateTime.Now;
						
						this.Add(calendar, calendarProperties);
						return Get(calendar, field);
					}
				}

				/// <summary>
				/// Sets the time to the calendar
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="milliseconds">differences from an specific date to establish on the update</param>
				public void SetTimeInMilliseconds(System.Globalization.Calendar calendar, long milliseconds)
				{
					if (this[calendar] != null) 
					{
						((CalendarProperties)this[calendar]).dateTime = new System.DateTime(10000 * milliseconds);
					} 
					else 
					{
						CalendarProperties calendarProperties = new CalendarProperties();
						calendarProperties.dateTime = new System.DateTime(10000 * milliseconds);
						
						this.Add(calendar, calendarProperties);
					}
				}       

				/// <summary>
				/// Gets the first week day on the DateTimeFormatInfo
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <returns>A week day</returns>
				public DayOfWeek GetFirstDayOfWeek(System.Globalization.Calendar calendar) 
				{
					// An entry that exists but has a null format fails this test, and the else
					// branch then gives that entry a format.
					if (this[calendar] != null && ((CalendarProperties)this[calendar]).dateTimeFormat != null) 
						return ((CalendarProperties)this[calendar]).dateTimeFormat.FirstDayOfWeek;
					else 
					{
						CalendarProperties calendarProperties = this[calendar] != null ? (CalendarProperties)this[calendar] : new CalendarProperties();
						// CurrentInfo is commonly read-only and shared, so a copy is stored.
						calendarProperties.dateTimeFormat = (System.Globalization.DateTimeFormatInfo)System.Globalization.DateTimeFormatInfo.CurrentInfo.Clone();
						
						if (this[calendar] == null)
							this.Add(calendar, calendarProperties);
						return GetFirstDayOfWeek(calendar);
					}
				}

				/// <summary>
				/// Sets the first week day for a calendar DateTimeFormatInfo
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="firstDayOfWeek">A week day value</param>
				public void SetFirstDayOfWeek(System.Globalization.Calendar calendar, DayOfWeek firstDayOfWeek)
				{
					if (this[calendar] != null && ((CalendarProperties)this[calendar]).dateTimeFormat != null) 
					{
						((CalendarProperties)this[calendar]).dateTimeFormat.FirstDayOfWeek = firstDayOfWeek;
					}
					else 
					{
						CalendarProperties calendarProperties = this[calendar] != null ? (CalendarProperties)this[calendar] : new CalendarProperties();
						calendarProperties.dateTimeFormat = (System.Globalization.DateTimeFormatInfo)System.Globalization.DateTimeFormatInfo.CurrentInfo.Clone();
						
						if (this[calendar] == null)
							this.Add(calendar, calendarProperties);
						SetFirstDayOfWeek(calendar, firstDayOfWeek);
					}
				}

				/// <summary>
				/// Remove the instance of a calendar
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				public void Clear(System.Globalization.Calendar calendar)
				{
					if (this[calendar] != null)
					{
						this.Remove(calendar);
					}
				}

				/// <summary>
				/// Sets the given calendar to zero on the given field value
				/// </summary>
				/// <param name="calendar">A calendar instance</param>
				/// <param name="field">A field value</param>
				public void Clear(System.Globalization.Calendar calendar, int field) 
				{
					// This writes 0 into the field. When no entry exists, Set first creates one
					// from now.
					if (this[calendar] != null)
					{
						Set(calendar, field, 0);
					}
					else
					{
						Set(calendar, field, 0);
					}
				}

				/// <summary>
				/// A inner class to manage the calendar properties
				/// </summary>
				private class CalendarProperties 
				{
					public System.DateTime dateTime;
					public System.Globalization.DateTimeFormatInfo dateTimeFormat;
				}
			}
		}

		/// <summary>
		/// A manager class for DateTimeFormatInfo. This class provides a mechanism to 
		/// modify DateTimeFormatInfo.
		/// </summary>
		public class DateTimeFormatManager 
		{
			/// <summary>
			/// A hashtable to manage several DateTimeFormatInfo instances
			/// </summary>
			public static DateTimeFormatHashTable manager = new DateTimeFormatHashTable();

			/// <summary>
			/// A Hashtable that contains all the datetime formats. This class is the 
			/// mechanism to control the DateTimeFormatInfo instances. 
			/// </summary>
			public class DateTimeFormatHashTable : System.Collections.Hashtable
			{
				/// <summary>
				/// A inner class to manage the date time format properties
				/// </summary>
				private class DateTimeFormatProperties 
				{
					/// <summary>
					/// These defaults match what the getters return when a format has no entry.
					/// </summary>
					public string DateFormatPattern = "d-MMM-yy";
					public string TimeFormatPattern = "h:mm:ss tt";
				}

				/// <summary>
				/// Set the date format pattern for a DateTimeFormatInfo
				/// </summary>
				/// <param name="format">A DateTimeFormatInfo instance</param>
				/// <param name="newPattern">A date format pattern</param>
				public void SetDateFormatPattern(System.Globalization.DateTimeFormatInfo format, string newPattern)
				{
					if (this[format] != null) 
						((DateTimeFormatProperties)this[format]).DateFormatPattern = newPattern;
					else 
					{
						DateTimeFormatProperties dateTimeFormatProperties = new DateTimeFormatProperties();
						dateTimeFormatProperties.DateFormatPattern = newPattern;
						
						this.Add(format, dateTimeFormatProperties);
					}
				}

				/// <summary>
				/// Retrieves the date format pattern from a DateTimeFormatInfo
				/// </summary>
				/// <param name="format">The date format</param>
				/// <returns>The currents date format pattern</returns>
				public string GetDateFormatPattern(System.Globalization.DateTimeFormatInfo format) 
				{
					if (this[format] == null)
						return "d-MMM-yy"; 
					else
						return ((DateTimeFormatProperties)this[format]).DateFormatPattern;
				}

				/// <summary>
				/// Sets the time format pattern for the DateTime format.
				/// </summary>
				/// <param name="format">A DateTimeFormatInfo instance</param>
				/// <param name="newPattern">A date time format pattern</param>
				public void SetTimeFormatPattern(System.Globalization.DateTimeFormatInfo format, string newPattern) 
				{
					if (this[format] != null) 
					{
						((DateTimeFormatProperties)this[format]).TimeFormatPattern = newPattern;
					}
					else 
					{
						DateTimeFormatProperties dateTimeFormatProperties = new DateTimeFormatProperties();
						dateTimeFormatProperties.TimeFormatPattern = newPattern;
						this.Add(format, dateTimeFormatProperties);
					}
				}

				/// <summary>
				/// Gets the time format patter for the given DateTimeFormatInfo
				/// </summary>
				/// <param name="format">A DateTimeFormatInfo instance</param>
				/// <returns>The current time format pattern</returns>
				public string GetTimeFormatPattern(System.Globalization.DateTimeFormatInfo format)
				{
					if (this[format] == null)
						return "h:mm:ss tt";
					else
						return ((DateTimeFormatProperties)this[format]).TimeFormatPattern;
				}
			}
		}
	}
}
