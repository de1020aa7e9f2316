/*
 * String helpers for search and removal with optional case sensitivity, comparison that allows a
 * set number of differing characters, quoting, removing characters the file system rejects, and
 * case-insensitive replacement. The case-insensitive paths use current-culture rules. Several
 * helpers return null or empty input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicManager.Extensions.System;
using System.IO;

namespace MusicManager.Extensions.System
{
	internal static class ExtString
	{
		internal static bool Contains(this string searchString, string input, bool caseSensitive)
		{
			// Without case sensitivity, a match is any index other than -1 under a current-culture
			// ignore-case search.
			if (caseSensitive)
				return searchString.Contains(input);
			else
				return searchString.IndexOf(input, StringComparison.CurrentCultureIgnoreCase) != -1;
		}

		internal static string Remove(this string input, string valueToRemove, bool caseSensitive)
		{
			if (string.IsNullOrEmpty(valueToRemove))
				return input;

			StringComparison comparison = StringComparison.CurrentCulture;
			if (caseSensitive == false)
				comparison = StringComparison.CurrentCultureIgnoreCase;

			int index = input.IndexOf(valueToRemove, comparison);
			string output = input;
			// Each pass searches again from the start, so text that joins into a new match after a
			// removal is removed too: "aabb" minus "ab" gives "ab" and then "".
			while (index >= 0)
			{
				output = output.Remove(index, valueToRemove.Length);
				index = output.IndexOf(valueToRemove, comparison);
			}
			return output;
		}

		internal static bool ApproximateCompare(this string input, string compareTo, int allowedNotMatchingChars)
		{
			if (string.IsNullOrEmpty(input) && string.IsNullOrEmpty(compareTo))
				return true;
			
			if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(compareTo))
				return false;
			input = input.ToLower();
			compareTo = compareTo.ToLower();
			if (input == compareTo)
				return true;
			
			// Each extra character in the longer string already counts as one mismatch, so a
			// length gap larger than the allowance fails at once.
			int minLengthDiff = Math.Abs(compareTo.Length - input.Length);
			
			if (minLengthDiff > allowedNotMatchingChars)
				return false;
			
			// shorterInput ends up holding the longer string cut to the shorter one's length, and
			// longerInput holds the shorter string. The loop only needs two strings of equal
			// length. For example, "Hello" vs "Help" with allowance 2 gives a length gap of 1,
			// then "hell" vs "help" adds one mismatch, for a total of 2, so the result is true.
			string shorterInput = input;
			string longerInput = compareTo;
			if (input.Length > compareTo.Length)
			{
				shorterInput = input.Substring(0, compareTo.Length);
				longerInput = compareTo;
			}
			else
			{
				shorterInput = compareTo.Substring(0, input.Length);
				longerInput = input;
			}
			int notMatchingCounter = minLengthDiff;
			for (int i = 0; i < shorterInput.Length; i++)
			{
				if (shorterInput[i] != longerInput[i])
					notMatchingCounter++;
				if (notMatchingCounter > allowedNotMatchingChars)
					return false;
			}
			return true;
		}

		internal static string PutQuotesAround(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			return "\"" + input + "\"";
		}
		internal static string RemoveIllegalFileCharacters(this string input)
		{
			string val;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				val = c.ToString();
				// Invalid characters are deleted, not replaced, and the result is trimmed.
				input = input.Replace(val, string.Empty);
			}
			return input.Trim();
		}
		internal static string RemoveIllegalPathCharacters(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			string val;
			foreach (char c in Path.GetInvalidPathChars())
			{
				val = c.ToString();
				input = input.Replace(val, string.Empty);
			}
			return input.Trim();
		}
		internal static string RemoveIllegalFileSystemCharacters(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			return RemoveIllegalPathCharacters(RemoveIllegalFileCharacters(input)).Trim();
		}
		internal static string TrimNullable(this string input)
		{
			if (input == null)
				return null;
			return input.Trim();
		}
		internal static bool EqualsExt(this string input1, string input2)
		{
			if (string.IsNullOrEmpty(input1) && string.IsNullOrEmpty(input2))
				return true;
			// Besides ignoring case, null and empty count as equal.
			return string.Equals(input1, input2, StringComparison.CurrentCultureIgnoreCase);
		}
		internal static string ReplaceCaseInsensitive(this string source, string oldValue, string newValue)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(oldValue) || oldValue.Equals(newValue))
				return source;

			string sourceToLower = source.ToLower();
			string oldValueToLower = oldValue.ToLower();			
			int index = 0;
			int replacedValueLength = 0;
			// The search resumes after the inserted text, so the replacement itself is never
			// matched again. Replacing "a" with "b" in "aAa" finds index 0, then 1, then 2, and
			// gives "bbb". When the new value is empty, the search resumes at the same index
			// because the text has shifted left.
			while ((index = sourceToLower.IndexOf(oldValueToLower, index + replacedValueLength)) >= 0)
			{
				source = source.Remove(index, oldValue.Length);
				source = source.Insert(index, newValue ?? string.Empty);
				sourceToLower = source.ToLower();
				replacedValueLength = string.IsNullOrEmpty(newValue) ? 0 : newValue.Length;
			}
			return source;
		}
	}
}
