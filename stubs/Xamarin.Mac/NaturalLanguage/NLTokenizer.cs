// Stand-in for the macOS host (Xamarin.Mac, NaturalLanguage): a tokenizer that splits text into
// words, sentences or paragraphs by Unicode character classes; no language model is behind it.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Foundation;

namespace NaturalLanguage
{
	public enum NLTokenUnit
	{
		Word,
		Sentence,
		Paragraph,
		Document,
	}

	[Flags]
	public enum NLTokenizerAttributes : ulong
	{
		None = 0,
		Numeric = 1,
		Symbolic = 2,
		Emoji = 4,
	}

	public enum NLLanguage
	{
		Undetermined,
		English,
		German,
		French,
		Spanish,
		Italian,
		Portuguese,
		Dutch,
		Czech,
		Polish,
		Russian,
		Japanese,
		SimplifiedChinese,
		TraditionalChinese,
		Korean,
	}

	public delegate void NLTokenizerEnumerateContinuationHandler(NSRange tokenRange, NLTokenizerAttributes flags, out bool stop);

	public class NLTokenizer : NSObject
	{
		// A word is a run of letters, marks and digits; an apostrophe or hyphen between two such
		// characters stays inside it ("don't").
		static readonly Regex word = new Regex(@"[\p{L}\p{M}\p{Nd}_]+(?:['’][\p{L}\p{M}\p{Nd}_]+)*");
		static readonly Regex sentence = new Regex(@"[^\s].*?(?:[.!?…]+(?=\s|$)|(?=\n\s*\n)|$)", RegexOptions.Singleline);
		static readonly Regex paragraph = new Regex(@"[^\r\n]+");

		public NLTokenizer(NLTokenUnit unit)
		{
			Unit = unit;
		}

		public NLTokenUnit Unit { get; }

		public string String { get; set; }

		/// <summary>Word boundaries here do not depend on the language.</summary>
		public void SetLanguage(NLLanguage language)
		{
		}

		public void EnumerateTokens(NSRange range, NLTokenizerEnumerateContinuationHandler handler)
		{
			var text = String ?? string.Empty;
			int start = (int)range.Location, length = Math.Min((int)range.Length, text.Length - start);
			if (length <= 0)
				return;
			if (Unit == NLTokenUnit.Document)
			{
				handler(new NSRange(start, length), NLTokenizerAttributes.None, out _);
				return;
			}
			var pattern = Unit == NLTokenUnit.Word ? word : Unit == NLTokenUnit.Sentence ? sentence : paragraph;
			for (var m = pattern.Match(text, start, length); m.Success; m = m.NextMatch())
			{
				if (m.Length == 0)
					continue;
				var flags = Unit == NLTokenUnit.Word && Regex.IsMatch(m.Value, @"^\p{Nd}+$") ? NLTokenizerAttributes.Numeric : NLTokenizerAttributes.None;
				handler(new NSRange(m.Index, Unit == NLTokenUnit.Word ? m.Length : m.Value.TrimEnd().Length), flags, out var stop);
				if (stop)
					return;
			}
		}
	}
}
