// Stand-in for the macOS host (Xamarin.Mac, Foundation): strings, numbers, dates, ranges and
// errors as plain .NET values.
using System;

namespace Foundation
{
	public class NSString : NSObject
	{
		public static readonly NSString Empty = new NSString(string.Empty);

		readonly string value;

		public NSString() : this(string.Empty)
		{
		}

		public NSString(string str)
		{
			value = str ?? throw new ArgumentNullException(nameof(str));
		}

		public nint Length => value.Length;

		public static NSString FromData(NSData data, NSStringEncoding encoding)
		{
			if (data == null)
				return null;
			var bytes = data.ToArray();
			switch (encoding)
			{
				// Bytes that are invalid in the encoding decode to replacement characters here,
				// where Foundation gives null.
				case NSStringEncoding.UTF8: return new NSString(System.Text.Encoding.UTF8.GetString(bytes));
				case NSStringEncoding.ASCIIStringEncoding: return new NSString(System.Text.Encoding.ASCII.GetString(bytes));
				case NSStringEncoding.Unicode: return new NSString(System.Text.Encoding.Unicode.GetString(bytes));
				// Any encoding not named above, ISOLatin1 included, is decoded as Latin-1 (code
				// page 28591) here; Foundation decodes with the encoding that was asked for.
				default: return new NSString(System.Text.Encoding.GetEncoding(28591).GetString(bytes));
			}
		}

		public NSString CreateStringByRemovingPercentEncoding() => new NSString(Uri.UnescapeDataString(value));

		public static implicit operator NSString(string str) => str == null ? null : new NSString(str);

		public static implicit operator string(NSString str) => str?.value;

		public override string ToString() => value;

		public override bool Equals(object obj) => obj is NSString other && other.value == value;

		public override int GetHashCode() => value.GetHashCode();

		public static bool operator ==(NSString a, NSString b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));

		public static bool operator !=(NSString a, NSString b) => !(a == b);
	}

	public enum NSStringEncoding : ulong
	{
		ASCIIStringEncoding = 1,
		UTF8 = 4,
		ISOLatin1 = 5,
		Unicode = 10,
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;

		NSData(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

		public nuint Length => (nuint)bytes.Length;

		public byte[] ToArray() => (byte[])bytes.Clone();
	}

	public class NSNumber : NSObject
	{
		readonly object value;

		public NSNumber(bool value) { this.value = value; }
		public NSNumber(int value) { this.value = (long)value; }
		public NSNumber(long value) { this.value = value; }
		public NSNumber(uint value) { this.value = (long)value; }
		public NSNumber(ulong value) { this.value = value; }
		public NSNumber(nint value) { this.value = (long)value; }
		public NSNumber(float value) { this.value = (double)value; }
		public NSNumber(double value) { this.value = value; }

		public static NSNumber FromBoolean(bool value) => new NSNumber(value);
		public static NSNumber FromInt32(int value) => new NSNumber(value);

		public bool BoolValue => Convert.ToBoolean(value);
		public int Int32Value => Convert.ToInt32(value);
		public long Int64Value => Convert.ToInt64(value);
		double DoubleValue => Convert.ToDouble(value);

		/// <summary>The boxed .NET value: a bool, long, ulong or double.</summary>
		internal object Value => value;

		public override string ToString() => value is bool b ? (b ? "1" : "0") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

		public override bool Equals(object obj) => obj is NSNumber other && other.DoubleValue.Equals(DoubleValue);

		public override int GetHashCode() => DoubleValue.GetHashCode();
	}

	public class NSDate : NSObject
	{
		static readonly DateTime referenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public NSDate(double secondsSinceReferenceDate)
		{
			SecondsSinceReferenceDate = secondsSinceReferenceDate;
		}

		public double SecondsSinceReferenceDate { get; }

		public static explicit operator NSDate(DateTime dateTime) =>
			new NSDate((dateTime.ToUniversalTime() - referenceDate).TotalSeconds);

		public static explicit operator DateTime(NSDate date) => referenceDate.AddSeconds(date.SecondsSinceReferenceDate);

		public override bool Equals(object obj) => obj is NSDate other && other.SecondsSinceReferenceDate == SecondsSinceReferenceDate;

		public override int GetHashCode() => SecondsSinceReferenceDate.GetHashCode();
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;

		public NSRange(nint start, nint len)
		{
			Location = start;
			Length = len;
		}

		public override string ToString() => $"[Location={Location}, Length={Length}]";
	}

	public class NSError : NSObject
	{
		public NSError(NSString domain, nint code, NSDictionary userInfo = null)
		{
			Domain = domain;
			Code = code;
			UserInfo = userInfo;
		}

		public string Domain { get; }
		public nint Code { get; }
		public NSDictionary UserInfo { get; }

		public string LocalizedDescription =>
			UserInfo?.ObjectForKey(new NSString("NSLocalizedDescription"))?.ToString() ?? $"The operation couldn't be completed. ({Domain} error {Code}.)";

		public override string ToString() => LocalizedDescription;
	}
}
