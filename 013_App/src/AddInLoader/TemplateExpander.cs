using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace AddInLoader
{
  internal static class TemplateExpander
  {
    /// <summary>
    /// Splits on '}' first and then on '${', so "a${x}b" gives Literal a, Open, Literal x, Close,
    /// Literal b.
    /// </summary>
    private static List<TemplateToken> Tokenize(string input)
    {
      List<TemplateToken> tokens = new List<TemplateToken>();

      string[] str = input.Split('}');
      for (int x = 0; x < str.Length; x++)
      {
        if (str[x].Length > 0)
        {
          var y = str[x].Split(new[] { TokenStart }, StringSplitOptions.None);
          for (int z = 0; z < y.Length; z++)
          {
            // Add in either the text found prior to the token or just the token without ${
            if (y[z].Length > 0)
            {
              tokens.Add(new TemplateToken { Kind = TokenKind.Literal, Text = y[z] });
            }
            if (z != y.Length - 1)
            {
              tokens.Add(new TemplateToken { Kind = TokenKind.Open, Text = null });
            }
          }
        }
        // Only put in a } token if this isn't the end of the list, (i.e. all } tokens should have matching { tokens)
        if (x != str.Length - 1)
        {
          tokens.Add(new TemplateToken { Kind = TokenKind.Close, Text = null });
        }
      }
      return tokens;
    }
    /// <summary>
    /// Replaces innermost tokens repeatedly until none is replaceable; unknown tokens are kept as
    /// written text.
    /// </summary>
    public static string Expand(string str, Func<string, string> getStringPropertyValue, string timeZoneID, Func<DateTime> getDateTimeUTCFunc = null)
    {
      if (!str.Contains(TokenStart)) { return str; }

      List<TemplateToken> subStrings = Tokenize(str);
      // All datetimeregionnow tokens share this instant, so one expansion yields consistent times.
      DateTime _effective_simtime = getDateTimeUTCFunc != null ? getDateTimeUTCFunc() : DateTime.UtcNow;
      bool found = false;
      do
      {
        found = false;
        // Each pass replaces one token and restarts the scan, so nested tokens like
        // ${property:${x}} expand inside out.
        int foundIdx = subStrings.FindIndex(match => match.Kind == TokenKind.Open);
        while (foundIdx != -1)
        {
          // Only an open token followed by text and a close token is replaced
          if ((foundIdx + 1 < subStrings.Count) && (foundIdx + 2 < subStrings.Count) && (subStrings[foundIdx + 1].Kind == TokenKind.Literal) && (subStrings[foundIdx + 2].Kind == TokenKind.Close))
          {
            string token = subStrings[foundIdx + 1].Text;
            // Check to see if it has a :, if so, see what it has
            var pieces = token.Split(':');
            string pathReplacement = null;
            string formatStr = null;
            if (pieces.Length >= 2)
            {
              // The "property:" attribute is an indirect property thing with the format property:{Path.To.Property}
              if (pieces[0] == PropertyPrefix)
              {
                try
                {
                  pathReplacement = getStringPropertyValue?.Invoke(pieces[1]);
                  // Colons after the property path belong to the format, e.g. "HH:mm" from
                  // property:Start:HH:mm.
                  formatStr = pieces.Length > 2 ? string.Join(":", pieces.Skip(2)) : null;
                  if (formatStr != null)
                  {
                    // With a format, the property value must parse as a DateTime; on failure the
                    // token is left unchanged.
                    pathReplacement = DateTime.Parse(pathReplacement).ToString(formatStr);
                  }
                }
                catch (Exception e)
                {
                  Trace.TraceError($"Problem converting '{pathReplacement}' to DateTime or applying format string '{formatStr}'. Message: {e.Message}");
                  pathReplacement = null;
                }
              }
              // Insert the current time (UTC is the default)
              else if (pieces[0] == DateTimeRegionNowPrefix)
              {
                // Get the format string specified
                string format_string = string.Join(":", pieces.Skip(1));

                // Default to no time addition
                double addTime = 0;
                // The last piece is an hour offset when it parses; e.g. datetimeregionnow:HH:mm gives
                // no offset because "mm" fails to parse, and keeps "HH:mm" as the format.
                if (pieces.Length > 2 && double.TryParse(pieces[pieces.Length - 1], out double timeParse))
                {
                  addTime = timeParse;
                  format_string = string.Join(":", pieces.Skip(1).Take(pieces.Length - 2));
                }
                DateTime addedtime = _effective_simtime + TimeSpan.FromHours(addTime);

                if (string.IsNullOrWhiteSpace(timeZoneID))
                {
                  // An empty zone uses the machine's local zone; the field is updated here so
                  // later tokens reuse it.
                  timeZoneID = TimeZoneInfo.Local.Id;
                }

                try
                {
                  TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(timeZoneID);
                  if (tz != null)
                  {
                    // set pathReplacement using format and time adjustment
                    pathReplacement = TimeZoneInfo.ConvertTimeFromUtc(addedtime, tz).ToString(format_string);
                  }
                }
                catch (Exception e)
                {
                  Trace.TraceError("Problem converting '" + token + "' into a valid date time replace. Message: " + e.Message);
                  pathReplacement = null;
                }
              }
              // Insert the specified environment variable
              else if (pieces[0] == "env")
              {
                // Get the environment variable name
                string envvarname = pieces[1];

                // Get the value of the provided environment variable
                string envvarvalue = Environment.GetEnvironmentVariable(envvarname);

                // Make sure we only load DORVETEC_VARS into models, and not system variables like PATH
                if (envvarname.StartsWith("DORVETEC_VAR_", StringComparison.Ordinal) && !string.IsNullOrEmpty(envvarvalue))
                {
                  pathReplacement = envvarvalue;
                }
                else
                {
                  pathReplacement = "";
                  Trace.TraceError("Invalid environment variable specified: " + envvarname);
                }
              }
            }
            // No token could be determined from this, assume we take it as is and replace it
            if (pathReplacement == null)
            {
              // Rebuilds the original text so an unrecognised token is kept as written.
              pathReplacement = TokenStart + token + "}";
            }

            // Removes the Open, Literal and Close trio at the same index.
            subStrings.RemoveAt(foundIdx);
            subStrings.RemoveAt(foundIdx);
            subStrings.RemoveAt(foundIdx);
            subStrings.Insert(foundIdx, new TemplateToken { Kind = TokenKind.Literal, Text = pathReplacement });
            // Now see if before or after are just text, if they are, just make this a text only as well
            if ((foundIdx - 1 >= 0) && (subStrings[foundIdx - 1].Kind == TokenKind.Literal))
            {
              subStrings.RemoveAt(foundIdx);
              subStrings[foundIdx - 1].Text = subStrings[foundIdx - 1].Text + pathReplacement;
              foundIdx -= 1;
            }
            if ((foundIdx + 1 < subStrings.Count) && (subStrings[foundIdx + 1].Kind == TokenKind.Literal))
            {
              string text = subStrings[foundIdx + 1].Text;
              subStrings.RemoveAt(foundIdx + 1);
              subStrings[foundIdx].Text = subStrings[foundIdx].Text + text;
            }
            found = true;
            break;
          }
          else
          {
            foundIdx = subStrings.FindIndex(foundIdx + 1, match => match.Kind == TokenKind.Open);
          }
        }
      } while (found);

      // Now convert back to a string
      StringBuilder sb = new StringBuilder();
      foreach (TemplateToken substr in subStrings)
      {
        switch (substr.Kind)
        {
          case TokenKind.Open:
            {
              sb.Append(TokenStart);
            }
            break;
          case TokenKind.Close:
            {
              sb.Append("}");
            }
            break;
          case TokenKind.Literal:
            {
              sb.Append(substr.Text);
            }
            break;
        }
      }
      return sb.ToString();
    }
    public static bool ContainsTokens(string input)
    {
      return input.Contains(TokenStart);
    }
    private const string TokenStart = "${";
    private const string PropertyPrefix = "property";
    private const string DateTimeRegionNowPrefix = "datetimeregionnow";

    enum TokenKind
    {
      Literal,
      Open,
      Close
    }
    class TemplateToken
    {
      private TokenKind kind;
      private string text;
      public TokenKind Kind
      {
        get { return kind; }
        set { kind = value; }
      }
      public string Text
      {
        get { return text; }
        set { text = value; }
      }
    }
  }
}
