/*
 * Represents a parenthesized IMAP list whose items are plain objects, nested lists or other
 * special parameters, and converts it in both directions. Output writes the items inside brackets,
 * separated by spaces, to the stream and to Trace, and lets each SpecialParameter item write
 * itself. ToString builds the same form in memory but rejects items that cannot be rendered
 * inline. FromStream parses a list from the current input line, calling itself for nested lists
 * and passing quoted and literal items to their own parsers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using MailClient.Resources.Protocols.Imap.Base;
using MailClient.Utils;

namespace MailClient.Imap.Base
{
	public sealed class ListParameter : SpecialParameter, IEnumerable<object>
	{
		private readonly List<object> parameters;
		/// <summary>
		/// Output sets this to the item being written, or null for a plain item. Literal forwards
		/// to whatever it holds at that moment.
		/// </summary>
		private SpecialParameter currentSpecial;
		private readonly object sendLock;

		private ListParameter()
		{
			parameters = new List<object>();
			sendLock = new object();
		}

		public ListParameter(params object[] parameters)
		{
			this.parameters = new List<object>(parameters);
			sendLock = new object();
		}

		public override bool Output(TextWriter wrStream, Command command)
		{
			// Serializes concurrent Output calls on one instance, so their items do not interleave
			// on the stream and currentSpecial is not overwritten during a write.
			lock (sendLock)
			{
				bool isFirstItem = true;
				Trace.Write("(");
				wrStream.Write('(');
				foreach (object param in parameters)
				{
					if (isFirstItem)
						isFirstItem = false;
					else
					{
						Trace.Write(' ');
						wrStream.Write(' ');
					}
					currentSpecial = param as SpecialParameter;
					if (currentSpecial != null)
						currentSpecial.Output(wrStream, command);
					else
					{
						Trace.Write(param.ToString());
						wrStream.Write(param.ToString());
					}
				}
				Trace.Write(")");
				wrStream.Write(')');
			}
			return true;
		}

		public override void Literal(TextWriter wrStream, string line)
		{
			currentSpecial.Literal(wrStream, line);
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			// The writer appends into the same builder, so text written by a special item's Output
			// lands in order with the text appended directly.
			StringWriter tw = new StringWriter(builder, CultureInfo.InvariantCulture);
			builder.Append('(');
			foreach (object param in parameters)
			{
				// Literal, authenticate, idle and byte-array items cannot be shown inline, so any
				// of them makes the whole call throw.
				if ((param is LiteralParameter) || (param is AuthenticateParameter) || (param is IdleParameter) || (param is byte[]))
					throw new InvalidOperationException(Parameters.InvalidParameterInList);
				builder.Append(' ');
				if (param is SpecialParameter)
					(param as SpecialParameter).Output(tw, null);
				else
					builder.Append(param.ToString());
			}
			// Every item was written after a space, so the space following '(' is removed; for
			// example, items A and B give "( A B", which becomes "(A B)". An empty list stays
			// "()".
			if (parameters.Count > 0)
				builder.Remove(1, 1);
			builder.Append(')');
			return builder.ToString();
		}

		public IEnumerator<object> GetEnumerator()
		{
			return parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public object this[int index] { get { return parameters[index]; } }

		public int Count { get { return parameters.Count; } }

		/// <summary>
		/// Read parameters from stream
		/// </summary>
		/// <param name="rdStream">Stream from which the Parameter will be read</param>
		/// <param name="input"><c>ref</c> input string loaded from the stream</param>
		/// <param name="inputOffset"><c>ref</c> position in the input string</param>
		/// <returns>Instance of ListParameter</returns>
		public static ListParameter FromStream(UnbufferedTextReader rdStream, ref string input, ref int inputOffset)
		{
			// Expects inputOffset to be inside input; returns null unless the list starts at that
			// position.
			if (input[inputOffset] == '(')
				inputOffset++;
			else
				return null;

			object parameter;
			ListParameter listParameter = new ListParameter();

			if (input[inputOffset] == ')')
			{
				inputOffset++;
				return listParameter;
			}

			while (inputOffset < input.Length)
			{
				if (input[inputOffset] == '(')
					parameter = FromStream(rdStream, ref input, ref inputOffset);
				else if (input[inputOffset] == '\"')
					parameter = QuotedParameter.FromStream(rdStream, ref input, ref inputOffset);
				else if ((input[inputOffset] == '{') || (inputOffset < input.Length - 1 && input[inputOffset] == '~' && input[inputOffset + 1] == '{'))
				{
					// The literal parser reads from the start of input, so the string is cut at
					// the literal and the offset is reset to 0.
					input = input.Substring(inputOffset);
					inputOffset = 0;
					parameter = LiteralParameter.FromStream(rdStream, ref input);
				}
				else
				{
					// A bare atom ends at the nearer of ')' and ' '. If only one of them is found,
					// Max picks it, because the missing one is -1. For example, "abc) d" from 0
					// gives 3 and the atom "abc".
					int endBracket = input.IndexOf(')', inputOffset);
					int endSpace = input.IndexOf(' ', inputOffset);
					int endOfStringItem;
					if (endBracket != -1 && endSpace != -1)
						endOfStringItem = Math.Min(endBracket, endSpace);
					else
						endOfStringItem = Math.Max(endBracket, endSpace);
					if (endOfStringItem == -1)
						return null;
					parameter = input.Substring(inputOffset, endOfStringItem - inputOffset);
					inputOffset = endOfStringItem;
					// The atom NIL becomes a NilParameter, not a string.
					if ((string)parameter == "NIL")
						parameter = new NilParameter();
				}
				if (parameter != null)
				{
					listParameter.parameters.Add(parameter);
					// An item that ran to the end of the line without a closing ')' makes the
					// whole parse return null.
					if (input.Length == inputOffset)
						return null;
					// After an item, ')' closes the list and a space is skipped. '(' is accepted
					// directly as the start of a nested list, and any other character is a parse
					// error.
					if (input[inputOffset] == ')')
					{
						inputOffset++;
						break;
					}
					else if (input[inputOffset] == ' ')
						inputOffset++;
					else if (input[inputOffset] != '(')
					{
						Trace.WriteLine(Parameters.ParseErrorHere + input.Substring(inputOffset));
						return null;
					}
				}
				else
					break;
			}

			return listParameter;
		}
	}
}
