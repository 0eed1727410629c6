/*
 * Extension helpers for trimming, splitting, quoting, wrapping and regex-replacing strings and for
 * building S3 keys, plus a character-shifting joiner and helpers that start work on dedicated
 * threads. Every regex here runs with a five-second timeout, so a slow pattern throws
 * RegexMatchTimeoutException instead of hanging. ToS3Key writes !hex! markers for disallowed
 * characters and UnescapeHexMarkers turns such markers back into characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Helpers;

namespace App.OwnerGantt
{
	internal static class StringExtensions
	{
		private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Puts a space between a lowercase letter and the capital after it: "dueDate" becomes "due
		/// Date".
		/// </summary>
		private static readonly Regex LowerUpperRegex = new Regex("(\\p{Ll})(\\p{Lu})", RegexOptions.Compiled, TimeSpan.FromSeconds(5));

		/// <summary>
		/// Splits a run of capitals from a capitalized word after it, keeping the last capital with
		/// the word: in "XMLFile" it matches "MLFil", giving "XML File".
		/// </summary>
		private static readonly Regex AcronymRegex = new Regex("(\\p{Lu}{2})(\\p{Lu}\\p{Ll}{2})", RegexOptions.Compiled, TimeSpan.FromSeconds(5));

		private const int MaxS3KeyLength = 1022;

		public static string RemoveSuffix(this string value, string suffix)
		{
			if (!value.EndsWith(suffix))
			{
				return value;
			}
			return value.Substring(0, value.Length - suffix.Length);
		}

		public static string RemovePrefix(this string value, string prefix)
		{
			if (!value.StartsWith(prefix))
			{
				return value;
			}
			return value.Substring(prefix.Length, value.Length - prefix.Length);
		}

		public static string SplitCamelCase(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			value = StringExtensions.LowerUpperRegex.Replace(value, "$1 $2");
			value = StringExtensions.AcronymRegex.Replace(value, "$1 $2");
			return value;
		}

		public static string RemoveWhitespace(this string value)
		{
			// \s also covers tabs and line breaks; RemoveSpaces drops only the ' ' character.
			return Regex.Replace(value, "\\s", "", RegexOptions.None, TimeSpan.FromSeconds(5));
		}

		public static string RemoveUnderscores(this string value)
		{
			return value.Replace("_", "");
		}

		public static bool HasWhitespace(this string value)
		{
			// True when the string holds at least one \s character, since only then does removal
			// change it.
			return value.RemoveWhitespace() != value;
		}

		public static string RemoveControlChars(this string value)
		{
			int num = 0;
			while (num < value.Length)
			{
				// Tab, line feed and carriage return are kept. After a removal the index stays
				// put, so the character that moved into that slot is checked next.
				if (char.IsControl(value[num]) && value[num] != '\t' && value[num] != '\n' && value[num] != '\r')
				{
					value = value.Remove(num, 1);
				}
				else
				{
					num++;
				}
			}
			return value;
		}

		public static string RemoveSpaces(this string str)
		{
			// Null and whitespace-only input, tabs included, give an empty string.
			if (string.IsNullOrWhiteSpace(str))
			{
				return string.Empty;
			}
			if (str.IndexOf(' ') == -1)
			{
				return str;
			}
			// Kept characters are copied forward over the removed spaces in one pass, and num ends
			// as the count kept.
			char[] array = str.ToCharArray();
			int num = 0;
			foreach (char c in array)
			{
				if (c != ' ')
				{
					array[num++] = c;
				}
			}
			return new string(array, 0, num);
		}

		public static string EscapeCsvField(this string value, char separator)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			bool flag = false;
			// Quoting is needed only for a quote, a line break or the separator. Inner quotes are
			// then doubled: a"b with ',' gives "a""b".
			if (value.IndexOfAny(new char[]
			{
				'"',
				'\n',
				'\r',
				separator
			}) != -1)
			{
				flag = true;
			}
			if (value.Contains('"'))
			{
				value = value.Replace("\"", "\"\"");
			}
			if (flag)
			{
				return "\"" + value + "\"";
			}
			return value;
		}

		public static List<string> WrapText(this string value, int maxLength)
		{
			List<string> list = new List<string>();
			if (!string.IsNullOrEmpty(value))
			{
				if (value.Length <= maxLength)
				{
					list.Add(value);
				}
				else
				{
					string text = "Line";
					// Takes up to maxLength characters ending before a character that is not a
					// word character or one of = > < \ ; & #, ending on punctuation, or at line
					// end, so lines break there. With maxLength 10, "{1,10}" is the resulting
					// quantifier.
					string pattern = string.Format("(?<{0}>.{{1,{1}}}(?:(?<=[^\\w\\s=><\\\\;&#])|(?=[^\\w=><\\\\;&#]|$))|.{{1,{1}}})\\s?", text, maxLength);
					// Text with no such break point inside the limit is cut at maxLength
					// characters.
					MatchCollection matchCollection = Regex.Matches(value, pattern, RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromSeconds(5));
					// Each match gives one line from the named group; the trailing \s? is consumed
					// by the match but stays out of the group, so lines do not end in the break
					// character.
					if (matchCollection != null && matchCollection.Count > 0)
					{
						foreach (object obj in matchCollection)
						{
							Match match = (Match)obj;
							list.Add(match.Groups[text].Value);
						}
					}
				}
			}
			return list;
		}

		public static string QuoteIdentifier(this string value)
		{
			// Backticks inside are doubled before wrapping: a`b becomes `a``b`.
			value = value.Replace("`", "``");
			value = "`" + value + "`";
			return value;
		}

		public static string ApplyFormatter(this string value, ExportContext context)
		{
			if (context != null)
			{
				return context.Intern(value);
			}
			return value;
		}

		public static string Truncate(this string value, int maxLength)
		{
			if (value.Length <= maxLength)
			{
				return value;
			}
			return value.Substring(0, maxLength);
		}

		public static string ReplaceRegex(this string value, string rgx, string replacement)
		{
			return Regex.Replace(value, rgx, replacement, RegexOptions.Compiled, StringExtensions.RegexTimeout);
		}

		public static string ReplaceRegex(this string value, string rgx, Func<Match, string> replacer)
		{
			MatchEvaluator evaluator = new MatchEvaluator(m => replacer(m));
			return Regex.Replace(value, rgx, evaluator, RegexOptions.Compiled, StringExtensions.RegexTimeout);
		}

		public static string ReplaceRegex(this string value, string rgx, Func<string, string> replacer)
		{
			return value.ReplaceRegex(rgx, delegate(Match m)
			{
				// The replacer sees only the matched text, not the Match object.
				return replacer(m.Value);
			});
		}

		public static string RemoveRegex(this string value, string rgx)
		{
			return value.ReplaceRegex(rgx, "");
		}

		public static string ToS3Key(this string value, bool asFolder = false, bool escape = true)
		{
			// Backslashes become slashes before escaping, so path separators survive instead of
			// turning into markers.
			string text = value.Replace("\\", "/");
			if (escape)
			{
				// Each character outside letters, digits and _ . * ' ( ) / - becomes its hex code
				// between exclamation marks, so a space becomes !20!. The '!' itself is escaped
				// too, as !21!, so literal text cannot be mistaken for a marker when unescaping.
				text = text.ReplaceRegex("[^a-zA-Z0-9_.*'\\)\\(/-]", new Func<string, string>(character => string.Format("!{0:X}!", (int)character[0])));
			}
			// Runs of slashes collapse to one and leading slashes are dropped: "//a///b" becomes
			// "a/b".
			text = text.ReplaceRegex("/+", "/").TrimStart(new char[]
			{
				'/'
			});
			// The limit is checked before a folder slash is added, so a folder key passing at 1021
			// characters can end at 1022.
			if (text.Length >= 1022)
			{
				throw new InvalidOperationException(string.Format("S3 key '{0}' is longer than {1} characters", text, 1022));
			}
			if (asFolder)
			{
				// An empty key stays empty rather than becoming a bare "/".
				if (!text.EndsWith("/") && text != string.Empty)
				{
					text += "/";
				}
			}
			else
			{
				text = text.TrimEnd(new char[]
				{
					'/'
				});
			}
			return text;
		}

		public static string UnescapeHexMarkers(this string value)
		{
			return value.ReplaceRegex("![a-fA-F0-9]+!", new Func<string, string>(delegate(string marker)
			{
				// Drops the two exclamation marks and parses the hex between them, so !20! gives a
				// space.
				char c = (char)int.Parse(marker.Substring(1, marker.Length - 2), NumberStyles.HexNumber);
				return new string(new char[]
				{
					c
				});
			}));
		}

		public static string Between(this string value, string start, string end)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end))
			{
				return string.Empty;
			}
			// The end is searched for only after the start: "a[b]c" with "[" and "]" gives "b". A
			// missing start or end gives empty.
			int num = value.IndexOf(start);
			if (num == -1)
			{
				return string.Empty;
			}
			num += start.Length;
			int num2 = value.IndexOf(end, num);
			if (num2 == -1)
			{
				return string.Empty;
			}
			return value.Substring(num, num2 - num);
		}

		public static string WrapInRedBold(string value)
		{
			return "&nbsp;<b><color=#8B0000>" + value + "</color></b>";
		}

		public static string ReplaceHighlight(string value, string replacement)
		{
			// The lazy [\s\S]*? stops at the first closing tags, so each highlight made by
			// WrapInRedBold is replaced on its own, even across line breaks.
			return Regex.Replace(value, "&nbsp;<b><color=#8B0000>[\\s\\S]*?</color></b>", replacement, RegexOptions.None, TimeSpan.FromSeconds(5.0));
		}
	}

	internal static class CharOffsetJoiner
	{
		/// <summary>
		/// Shifts each character by its 1-based position within its own part, up at even indexes
		/// and down at odd ones. "ab" gives 'a'+1 then 'b'-2, and the count restarts at each part.
		/// </summary>
		public static string JoinShifted(string first, string second, string third)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			for (int i = 0; i < first.Length; i++)
			{
				stringBuilder.Append((char)(first[i] + (i + 1) * ((i % 2 == 0) ? 1 : (-1))));
			}
			for (int j = 0; j < second.Length; j++)
			{
				stringBuilder.Append((char)(second[j] + (j + 1) * ((j % 2 == 0) ? 1 : (-1))));
			}
			for (int k = 0; k < third.Length; k++)
			{
				stringBuilder.Append((char)(third[k] + (k + 1) * ((k % 2 == 0) ? 1 : (-1))));
			}
			return stringBuilder.ToString();
		}
	}

	internal static class TaskRunner
	{
		public static System.Threading.Tasks.Task RunLongRunning(Action action, System.Threading.CancellationToken? cancellationToken = default(System.Threading.CancellationToken?))
		{
			// LongRunning asks the default scheduler for a dedicated thread instead of a pool
			// thread. DenyChildAttach keeps tasks started inside from attaching, and a missing
			// token becomes CancellationToken.None.
			return System.Threading.Tasks.Task.Factory.StartNew(action, cancellationToken ?? System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.DenyChildAttach | System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
		}

		public static System.Threading.Tasks.Task A(Action action, System.Threading.CancellationToken? cancellationToken = default(System.Threading.CancellationToken?)) => RunLongRunning(action, cancellationToken);

		public static System.Threading.Tasks.Task<T> RunLongRunning<T>(Func<T> function, System.Threading.CancellationToken? cancellationToken = default(System.Threading.CancellationToken?))
		{
			return System.Threading.Tasks.Task.Factory.StartNew(function, cancellationToken ?? System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.DenyChildAttach | System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default);
		}

		public static System.Threading.Tasks.Task<T> RunLongRunning<T>(Func<System.Threading.Tasks.Task<T>> function, System.Threading.CancellationToken? cancellationToken = default(System.Threading.CancellationToken?))
		{
			// Unwrap gives a task that completes with the inner task's result instead of finishing
			// once the inner task is merely created.
			return System.Threading.Tasks.Task.Factory.StartNew(function, cancellationToken ?? System.Threading.CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.DenyChildAttach | System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default).Unwrap<T>();
		}

		/// <summary>
		/// Starts the asynchronous work on a dedicated thread, as RunLongRunning does, and gives a
		/// task that finishes when the work's own task does (the replication runner awaits it and
		/// then looks at how the work ended); the token cancels the start.
		/// </summary>
		public static System.Threading.Tasks.Task BeginMonitoringAsync<T>(Func<T> function, System.Threading.CancellationToken cancellationToken) where T : System.Threading.Tasks.Task
		{
			return System.Threading.Tasks.Task.Factory.StartNew<System.Threading.Tasks.Task>(() => function(), cancellationToken, System.Threading.Tasks.TaskCreationOptions.DenyChildAttach | System.Threading.Tasks.TaskCreationOptions.LongRunning, System.Threading.Tasks.TaskScheduler.Default).Unwrap();
		}
	}
}
