using System;

namespace MailClient.Recurrence
{
	/// <summary>
	/// Struct for Week day lists that allow order indicators.
	/// </summary>
	[Serializable]
	public struct WeekDayNum
	{
		/// <summary>
		/// Order specifier.
		/// </summary>
		public readonly int				OrderWeek;

		/// <summary>
		/// Day to specify.
		/// </summary>
		public readonly DayOfWeek		Day;


		/// <summary>
		/// Creates a new week day num from the parameters.
		/// </summary>
		public WeekDayNum(
			int				orderWeek,
			DayOfWeek		day
			)
		{
			this.OrderWeek		= orderWeek;
			this.Day			= day;
		}


		/// <summary>
		/// Creates a new week day num from a string
		/// </summary>
		public WeekDayNum(
			string	stringRep
			)
		{
			// The text is expected as order and day number separated by ';' or ','. A missing part throws
			// IndexOutOfRangeException, and a part that is not a number throws FormatException.
			string[] parts	=
				stringRep.Split(new char[] { ';', ',' });

			this.OrderWeek	= int.Parse(parts[0]);
			// The number is cast without a range check, so a value outside 0 to 6 gives an
			// undefined DayOfWeek.
			this.Day		= (DayOfWeek)int.Parse(parts[1]);
		}


		/// <summary>
		/// Returns us as a string.
		/// </summary>
		public override string ToString()
		{
			// The day is written as its number, for example 0 for Sunday.
			return OrderWeek.ToString() + "," +
				((int)Day).ToString();
		}
	}
}
