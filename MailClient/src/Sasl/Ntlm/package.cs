using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Text;
using System.Resources;

#region Sasl.Ntlm

namespace Sasl.Ntlm
{
	#region NtlmMessage

	public abstract class NtlmMessage
	{
		#region Constructor

		protected NtlmMessage(NtlmMessageType type) {
			this.type = type;
		}

		#endregion

		#region Abstract methods
		public abstract Byte[] GetBytes();
		#endregion

		#region Protected methods

		/// <summary>
		/// Writes the signature and the little-endian type into bytes 0 to 11. messageSize must be
		/// at least 12, or Array.Clear gets a negative count and throws.
		/// </summary>
		protected Byte[] PrepareMessage(Int32 messageSize) {
			Byte[] message = new Byte[messageSize];
			UInt32 dtype = (UInt32)type;

			// Clear buffer because Int32.GetBytes (inside BitConverter class) doesn't clear the MSB.
			// Buffer is set to 0 from offset 12 because it won't be overwritten entirely by message data.
			Array.Clear(message, 12, messageSize - 12);

			// Prepare message header.
			Buffer.BlockCopy(header, 0, message, 0, header.Length);
			message[header.Length + 0] = (Byte)dtype;
			message[header.Length + 1] = (Byte)(dtype >> 8);
			message[header.Length + 2] = (Byte)(dtype >> 16);
			message[header.Length + 3] = (Byte)(dtype >> 24);

			return message;
		}

		/// <summary>
		/// Checks only the fixed 12-byte prefix: the signature and a type matching the one this
		/// instance was built for. Subclasses read their own fields after calling this.
		/// </summary>
		protected virtual void Decode(byte[] message) {
			if (message == null) {
				throw new ArgumentNullException("message");
			}

			if (message.Length < 12) {
				throw new ArgumentException("Invalid message length.");
			}

			// Check message header
			for (int i = 0; i < header.Length; i++) {
				if (message[i] != header[i]) {
					throw new ArgumentException("Invalid message header.");
				}
			}
			if (BitConverter.ToUInt32(message, 8) != (uint)type) {
				throw new ArgumentException("Invalid message type.");
			}
		}

		/// <summary>
		/// Calculates the length of given array of AVPs.
		/// </summary>
		/// <param name="targetInformation">Set of AVPs. If this value is null, field's length is returned as zero.</param>
		/// <returns>Total length of set of AVPs.</returns>
		protected static UInt16 GetTargetInformationLength(AttributeValuePair[] targetInformation) {
			// Each pair adds its value length plus 4 header bytes. For example, values of 6 and 10
			// bytes give 24. The sum is kept in 16 bits.
			if (targetInformation == null)
				return 0;

			UInt16 length = 0;
			foreach (AttributeValuePair avPair in targetInformation) {
				length += (UInt16)(avPair.Value.Length + 4);
			}

			return length;
		}

		/// <summary>
		/// Converts AttributeValuePair[] to byte array.
		/// </summary>
		/// <param name="targetInformation">Separated AVP fields.</param>
		/// <param name="buffer">Byte array where fields will be written. This function don't check if set of AVPs can fit in the buffer.</param>
		/// <param name="offset">Offset which data will be written from.</param>
		protected static void GetTargetInformation(AttributeValuePair[] targetInformation, Byte[] buffer, Int32 offset) {
			// Each pair is written as a 2-byte type, a 2-byte length and the value, all
			// little-endian. targetInformation must not be null, since the foreach would throw.
			int index = offset;
			int avLength;

			foreach (AttributeValuePair avPair in targetInformation) {
				// Truncate AVs that are largest than 65535 bytes.
				avLength = Math.Min(avPair.Value.Length, UInt16.MaxValue);

				// Add AV Pair Type
				buffer[index] = (byte)avPair.Type; buffer[index + 1] = (byte)((UInt16)avPair.Type >> 8);

				// Add AV Pair Length
				buffer[index + 2] = (byte)avLength;	buffer[index + 3] = (byte)(avLength >> 8);

				// Add AV Pair Value
				Buffer.BlockCopy(avPair.Value, 0, buffer, index + 4, avLength);

				// Calculate next index.
				index += avLength + 4;
			}
		}

		#endregion

		#region Fields & Properties

		public NtlmFlags Flags {
			get { return flags; }
			set { flags = value; }
		}

		public NtlmMessageType Type {
			get { return type; }
		}

		private static readonly byte[] header = { (byte)'N', (byte)'T', (byte)'L', (byte)'M', (byte)'S', (byte)'S', (byte)'P', (byte)0x00 };

		private NtlmMessageType type;
		private NtlmFlags flags;
		#endregion
	}
	#endregion

	#region NegotiateMessage

	/// <summary>
	/// Builds the first NTLM message a client sends. The constructor without bytes fills Domain and
	/// Workstation from the local machine. The byte constructor leaves them null unless the
	/// message's flags say they were supplied.
	/// </summary>
	public class NegotiateMessage : NtlmMessage
	{
		#region Constructors

		public NegotiateMessage()
			: base(NtlmMessageType.Negotiate) {
			// Default domain and workstation are local domain and computer name.
			// Developer must set domain and workstation to null if this behaviour is no desirable.
			this.domain = Environment.UserDomainName;
			this.workstation = Environment.MachineName;
			this.Flags = NtlmFlags.NegotiateUnicode | NtlmFlags.RequestTarget | NtlmFlags.NegotiateNtlm | NtlmFlags.NegotiateAlwaysSign;
		}

		public NegotiateMessage(Byte[] message)
			: base(NtlmMessageType.Negotiate) {
			Decode(message);
		}


		#endregion

		#region NtlmMessage implementation

		/// <summary>
		/// Layout is an 8-byte signature, a 4-byte type, flags at 12, then the domain and
		/// workstation fields (length, maximum length, offset) at 16 and 24. The strings follow
		/// from byte 32. For example, domain "CORP" and workstation "PC1" give a 39-byte message,
		/// with the domain at 32 and the workstation at 36.
		/// </summary>
		public override Byte[] GetBytes() {
			const int constDataLength = 32; // 8 byte header + 24 bytes for message info.

			Int16 domainLength = 0;
			Int16 domainOffset = 32;
			Byte[] bytesDomain = null;

			Int16 workstationLength = 0;
			Int16 workstationOffset = 32;
			Byte[] bytesWorkstation = null;

			// Change flags
			this.Flags &= ~(NtlmFlags.NegotiateVersion | NtlmFlags.NegotiateDomainSupplied | NtlmFlags.NegotiateWorkstationSupplied);

			if (domain != null) {
				// Upper-cased with the invariant culture and encoded as ASCII, so one byte per
				// character is assumed by the length fields below.
				bytesDomain = Encoding.ASCII.GetBytes(domain.ToUpper(CultureInfo.InvariantCulture));
				domainLength = (Int16)bytesDomain.Length;
				this.Flags |= NtlmFlags.NegotiateDomainSupplied;

				// The workstation offset stays at 32 when no domain is written, so both offsets
				// may point to the same place when the domain is absent.
				workstationOffset += domainLength; // Add domain length to workstation offset only if domain is transmitted.
			}

			if (workstation != null) {
				bytesWorkstation = Encoding.ASCII.GetBytes(workstation.ToUpper(CultureInfo.InvariantCulture));
				workstationLength = (Int16)bytesWorkstation.Length;
				this.Flags |= NtlmFlags.NegotiateWorkstationSupplied;
			}

			Byte[] message = PrepareMessage(constDataLength + domainLength + workstationLength);

			// Fill message values
			message[12] = (byte)Flags; message[13] = (byte)((uint)Flags >> 8); message[14] = (byte)((uint)Flags >> 16); message[15] = (byte)((uint)Flags >> 24);
			// The length is written twice because the maximum-length field carries the same value
			// as the length field.
			message[16] = message[18] = (byte)domainLength; message[17] = message[19] = (byte)(domainLength >> 8);
			message[20] = (byte)domainOffset; message[21] = (byte)(domainOffset >> 8);
			message[24] = message[26] = (byte)workstationLength; message[25] = message[27] = (byte)(workstationLength >> 8);
			message[28] = (byte)workstationOffset; message[29] = (byte)(workstationOffset >> 8);

			// Add strings to message main buffer.
			if (domain != null)
				Buffer.BlockCopy(bytesDomain, 0, message, domainOffset, domainLength);
			if (workstation != null)
				Buffer.BlockCopy(bytesWorkstation, 0, message, workstationOffset, workstationLength);

			return message;
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Domain and workstation are read only when their flags are set; otherwise they stay null.
		/// An offset and length pointing past the array make GetString throw.
		/// </summary>
		protected override void Decode(byte[] message) {
			base.Decode(message);

			// Read flags
			this.Flags = (NtlmFlags)BitConverter.ToUInt32(message, 12);

			// Read domain
			if ((this.Flags & NtlmFlags.NegotiateDomainSupplied) != 0) {
				int length = BitConverter.ToUInt16(message, 16);
				int offset = BitConverter.ToUInt16(message, 20);
				this.domain = Encoding.ASCII.GetString(message, offset, length);
			}

			// Read workstation
			if ((this.Flags & NtlmFlags.NegotiateWorkstationSupplied) != 0) {
				int length = BitConverter.ToUInt16(message, 24);
				int offset = BitConverter.ToUInt16(message, 28);
				this.workstation = Encoding.ASCII.GetString(message, offset, length);
			}
		}
		#endregion

		#region Properties

		public String Domain {
			get {
				return domain;
			}
			set {
				domain = value;
			}
		}

		public String Workstation {
			get {
				return workstation;
			}
			set {
				workstation = value;
			}
		}

		#endregion

		#region Fields

		private String domain;
		private String workstation;

		#endregion
	}
	#endregion
}

#endregion

