/*
 * Formats a minute-of-day count as 12-hour clock text; for example, 810 gives "1:30 PM".
 */
#region using
using System;
#endregion

namespace BLUE.Abstract.Schedule
{
	public static class ScheduleGeneric
	{
		#region static methods
		public static string MinToString(float iMin)
		{
			// The cast truncates fractional minutes toward zero.
			return MinToString((int)iMin);
		}
		public static string MinToString(int iMin)
		{
			TimeSpan span = new TimeSpan(0,iMin,0);
			return (span.Hours > 12? span.Hours - 12:span.Hours).ToString()+
				":" +(span.Minutes <10?"0"+ span.Minutes.ToString():span.Minutes.ToString()) + 
				(span.Hours > 11? " PM" : " AM");
		}
		#endregion
	}

}
