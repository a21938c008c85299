using System;

namespace MailClient.Schedule
{
	/// <summary>
	/// Class preference of scheduled item.
	/// </summary>
	public sealed class ScheduleClass
	{
		// singleton for none instance
		static ScheduleClass noneClass = new ScheduleClass( StandardScheduleClass.None );

		// standard schedule class
		private readonly StandardScheduleClass scheduleClass;

		// custom class name
		private readonly string customClass;

		/// <summary>
		/// Create an instance of schedule class object for standard preferences.
		/// </summary>
		/// <param name="scheduleClass">
		/// Standard schedule preference.
		/// </param>
		public ScheduleClass( StandardScheduleClass scheduleClass )
		{
			// customClass stays null for standard classes.
			this.scheduleClass = scheduleClass; 
		}

		/// <summary>
		/// Create an instance of schedule class object for user-defined preference.
		/// </summary>
		/// <param name="customClass">
		/// User-defined class name to use as the preference. If set to null none will be used.
		/// </param>
		public ScheduleClass( string customClass )
		{
			scheduleClass = StandardScheduleClass.None; 
			// Custom names are kept in upper case, so "x-draft" and "X-DRAFT" compare equal and
			// hash alike.
			this.customClass = (customClass != null) ? customClass.ToUpper() : null; 
		}

		/// <summary>
		/// Create an instance of schedule class.
		/// </summary>
		/// <param name="scheduleClass">
		/// An instance of <see cref="ScheduleClass"/> to copy.
		/// </param>
		public ScheduleClass( ScheduleClass scheduleClass )
		{
			this.scheduleClass = scheduleClass.scheduleClass;
			this.customClass   = scheduleClass.customClass; 
		}

		/// <summary>
		/// Attempts to find a standard schedule class that matches the string
		/// provided as a schedule class text.
		/// </summary>
		/// <param name="scheduleClassString">
		/// A string to be parsed into class name, try resolve it to standard or use as custom class.
		/// </param>
		/// <returns></returns>
		public static ScheduleClass FromString(string scheduleClassString)
		{
			// Throws on a null input. Matching is done in upper case, so "private" resolves to
			// Private.
			scheduleClassString = scheduleClassString.ToUpper();

			// check for the standard types.
			switch (scheduleClassString)
			{
				// An empty string means no class, and so does not become an empty custom name.
				case "":
					return new ScheduleClass(StandardScheduleClass.None);
				case "PUBLIC":
					return new ScheduleClass(StandardScheduleClass.Public);
				case "PRIVATE":
					return new ScheduleClass(StandardScheduleClass.Private);
				case "CONFIDENTIAL":
					return new ScheduleClass(StandardScheduleClass.Confidential);
			}

			// fallback to custom type
			return new ScheduleClass(scheduleClassString);
		}

		/// <summary>
		/// Converts the object into its text equivalent
		/// </summary>
		/// <returns>
		/// returns the text equivalent
		/// results in an empty string if None
		/// </returns>
		public override String ToString()
		{
			// Custom names are written back in their upper-case form, and an empty string stands
			// for None.
			switch (this.scheduleClass)
			{
				case StandardScheduleClass.Public:
					return "PUBLIC";
				case StandardScheduleClass.Private:
					return "PRIVATE";
				case StandardScheduleClass.Confidential:
					return "CONFIDENTIAL";
				case StandardScheduleClass.None:
				default:
					// None yields an empty string
					return this.customClass ?? string.Empty;
			}
		}

		public StandardScheduleClass Class
		{
			get { return this.scheduleClass; }
		}

		public string CustomClass
		{
			get { return this.customClass; }
		}

		/// <summary>
		/// The same shared instance is returned on every call. Compare with Equals rather than by
		/// reference, since FromString("") builds a new instance.
		/// </summary>
		public static ScheduleClass None
		{
			get { return noneClass; }
		}

		/// <summary>
		/// Custom Equals override to provide comparison between nulls and value verification.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A non-ScheduleClass argument falls back to reference equality, so it is never equal.
			ScheduleClass otherClass = obj as ScheduleClass;
			if (otherClass == null)
				return base.Equals(obj);
			else
				return this.Class == otherClass.Class
					&& this.CustomClass == otherClass.CustomClass;
		}

		/// <summary>
		/// Generate a hash based on the values
		/// </summary>
		public override int GetHashCode()
		{
			// Built from the same two values that Equals compares, so equal instances get equal
			// hashes.
			return this.Class.GetHashCode() ^ (this.CustomClass != null ? this.CustomClass.GetHashCode() : 0);
		}
	}
}
