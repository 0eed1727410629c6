namespace Parsing {
    using AddInContexts;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Csv;
    using Engine;

    /// <summary>
    /// Splits expression text into tokens and finds the spans the compiler works on: a dotted name
    /// chain with its subscripts, the arguments of a call, and the groups inside brackets.
    /// </summary>
    /// <remarks>
    /// A member dot is not a token of its own: it is kept in the prefix of the name that follows
    /// it, together with any whitespace, so "A.B" is the names A and B, B with the prefix ".".
    /// </remarks>
    internal static class ExpressionParser {

        /// <summary>
        /// The outcome of parsing one text: the tokens, or the error that stopped the parse (then
        /// there are no tokens).
        /// </summary>
        internal readonly struct ParsedPath {

            private readonly Token2[] tokens;

            private readonly string error;

            public ParsedPath(Token2[] tokens, string error) {
                this.tokens = tokens;
                this.error = error;
            }

            public Token2[] GetTokens() {
                return tokens;
            }

            public string GetError() {
                return error;
            }

            public Token2[] A() {
                return GetTokens();
            }

            public string a() {
                return GetError();
            }
        }

        /// <summary>
        /// The tokens inside one bracket pair, or one comma-separated part of them. An empty group
        /// has LastIdx one below FirstIdx.
        /// </summary>
        internal readonly struct BracketGroup {

            public readonly int FirstIdx;

            public readonly int LastIdx;

            public BracketGroup(int firstIdx, int lastIdx) {
                FirstIdx = firstIdx;
                LastIdx = lastIdx;
            }

            public int NumInside() {
                return LastIdx - FirstIdx + 1;
            }
        }

        /// <summary>
        /// A span of tokens. For a name chain, StartIndex..LastIndex are its dotted names and
        /// StartIndex..EndIndex the whole reference, its subscripts and the names after them
        /// included. For an argument, StartIndex..EndIndex are its tokens (LastIndex is EndIndex).
        /// </summary>
        internal readonly struct TokenRange {

            public readonly int StartIndex;

            public readonly int LastIndex;

            public readonly int EndIndex;

            public TokenRange(int startIndex, int lastIndex, int endIndex) {
                StartIndex = startIndex;
                LastIndex = lastIndex;
                EndIndex = endIndex;
            }

            /// <summary>
            /// The number of dotted names at the start, e.g. 3 for "List.Colors.Red".
            /// </summary>
            public int GetPartCount() {
                return LastIndex - StartIndex + 1;
            }

            public int GetTokenCount() {
                return EndIndex - StartIndex + 1;
            }
        }

        /// <summary>
        /// Named numbers of the expression language, as the load value tokens know them.
        /// </summary>
        private static readonly string[] numberNames = { "Infinity", "NaN", "True", "False" };

        private static readonly double[] numberValues = { double.PositiveInfinity, double.NaN, 1.0, 0.0 };

        public static ParsedPath A(string text, List<Token2> buffer) {
            return Parse(text, buffer);
        }

        /// <summary>
        /// Tokenizes the text into buffer (a new list when null; the caller's list is appended to).
        /// Whitespace before a token becomes its prefix. Brackets and parentheses must pair up.
        /// </summary>
        public static ParsedPath Parse(string text, List<Token2> buffer) {
            List<Token2> tokens = buffer ?? new List<Token2>();
            int first = tokens.Count;
            Stack<ItemState> open = new Stack<ItemState>();
            StringBuilder prefix = new StringBuilder();
            bool dotted = false;
            int i = 0;
            text = text ?? string.Empty;
            while (i < text.Length) {
                char c = text[i];
                if (char.IsWhiteSpace(c)) {
                    prefix.Append(c);
                    i++;
                    continue;
                }
                bool afterOperand = tokens.Count > first && IsOperandEnd(tokens[tokens.Count - 1].Kind);
                if (c == '.' && !(i + 1 < text.Length && char.IsDigit(text[i + 1]) && !afterOperand)) {
                    // A member dot needs something before it and a name after it.
                    if (dotted || !afterOperand) {
                        return Failed();
                    }
                    dotted = true;
                    prefix.Append(c);
                    i++;
                    continue;
                }
                if (dotted && !(char.IsLetter(c) || c == '_' || c == '`')) {
                    return Failed();
                }
                int start = i;
                if (char.IsDigit(c) || c == '.') {
                    i = ScanNumber(text, i);
                    string number = text.Substring(start, i - start);
                    double value;
                    if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) {
                        return Failed();
                    }
                    tokens.Add(Token2.Number(prefix.ToString(), value, number));
                }
                else if (char.IsLetter(c) || c == '_') {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) {
                        i++;
                    }
                    tokens.Add(NameToken(prefix.ToString(), text.Substring(start, i - start), dotted));
                }
                else if (c == '`' || c == '"') {
                    string quoted = ScanQuoted(text, ref i);
                    if (quoted == null) {
                        return Failed();
                    }
                    tokens.Add(c == '`' ? Token2.Identifier(prefix.ToString(), quoted, true) : Token2.Quoted(prefix.ToString(), quoted));
                }
                else {
                    ItemState kind = OperatorKind(text, ref i);
                    if (kind == ItemState.Member0) {
                        return Failed();
                    }
                    if (kind == ItemState.Member6 || kind == ItemState.Member22) {
                        open.Push(kind);
                    }
                    else if (kind == ItemState.Member7 || kind == ItemState.Member23) {
                        if (open.Count == 0 || open.Pop() != (kind == ItemState.Member7 ? ItemState.Member6 : ItemState.Member22)) {
                            return Failed();
                        }
                    }
                    tokens.Add(Token2.Of(prefix.ToString(), kind));
                }
                prefix.Clear();
                dotted = false;
            }
            if (dotted || open.Count > 0) {
                return Failed();
            }
            return new ParsedPath(tokens.GetRange(first, tokens.Count - first).ToArray(), null);
        }

        private static ParsedPath Failed() {
            return new ParsedPath(null, ResourceStrings.InvalidExpression());
        }

        /// <summary>
        /// A name, a number, a text, Nothing, the parent object or a closing bracket ends an
        /// operand, so a dot may follow it.
        /// </summary>
        private static bool IsOperandEnd(ItemState kind) {
            return kind == ItemState.Member1 || kind == ItemState.Member2 || kind == ItemState.Member3 || kind == ItemState.Member4
                || kind == ItemState.Member5 || kind == ItemState.Member7 || kind == ItemState.Member23;
        }

        /// <summary>
        /// Nothing, ParentObject and the named numbers are keywords only where they start a chain;
        /// after a dot they are member names.
        /// </summary>
        private static Token2 NameToken(string prefix, string name, bool dotted) {
            if (!dotted) {
                if (NameComparer.A(name, PropertyNames.NothingName)) {
                    return Token2.Symbol(prefix, name);
                }
                if (NameComparer.A(name, "ParentObject")) {
                    return Token2.ParentReference(prefix, name);
                }
                for (int n = 0; n < numberNames.Length; n++) {
                    if (NameComparer.A(name, numberNames[n])) {
                        return Token2.Number(prefix, numberValues[n], numberNames[n]);
                    }
                }
            }
            return Token2.Identifier(prefix, name, false);
        }

        /// <summary>
        /// Digits with an optional fraction and exponent; returns the index after the number.
        /// </summary>
        private static int ScanNumber(string text, int i) {
            while (i < text.Length && char.IsDigit(text[i])) {
                i++;
            }
            if (i + 1 < text.Length && text[i] == '.' && char.IsDigit(text[i + 1])) {
                i++;
                while (i < text.Length && char.IsDigit(text[i])) {
                    i++;
                }
            }
            if (i < text.Length && (text[i] == 'e' || text[i] == 'E')) {
                int exponent = i + 1;
                if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-')) {
                    exponent++;
                }
                if (exponent < text.Length && char.IsDigit(text[exponent])) {
                    i = exponent;
                    while (i < text.Length && char.IsDigit(text[i])) {
                        i++;
                    }
                }
            }
            return i;
        }

        /// <summary>
        /// Reads a text between double quotes or a name between backticks, the quote doubled to
        /// stand for itself (as Token2.Render writes them). Returns null when it is not closed.
        /// </summary>
        private static string ScanQuoted(string text, ref int i) {
            char quote = text[i];
            StringBuilder value = new StringBuilder();
            i++;
            while (i < text.Length) {
                if (text[i] == quote) {
                    if (i + 1 < text.Length && text[i + 1] == quote) {
                        value.Append(quote);
                        i += 2;
                        continue;
                    }
                    i++;
                    return value.ToString();
                }
                value.Append(text[i]);
                i++;
            }
            return null;
        }

        /// <summary>
        /// The operator or bracket at i (two characters tried before one); Member0 when the
        /// character starts none.
        /// </summary>
        private static ItemState OperatorKind(string text, ref int i) {
            char c = text[i];
            char next = i + 1 < text.Length ? text[i + 1] : '\0';
            switch (c) {
                case '=':
                    if (next == '=') { i += 2; return ItemState.Member13; }
                    return ItemState.Member0;
                case '!':
                    if (next == '=') { i += 2; return ItemState.Member19; }
                    i++;
                    return ItemState.Member18;
                case '<':
                    if (next == '=') { i += 2; return ItemState.Member15; }
                    i++;
                    return ItemState.Member14;
                case '>':
                    if (next == '=') { i += 2; return ItemState.Member17; }
                    i++;
                    return ItemState.Member16;
                case '&':
                    if (next == '&') { i += 2; return ItemState.Member21; }
                    return ItemState.Member0;
                case '|':
                    if (next == '|') { i += 2; return ItemState.Member20; }
                    return ItemState.Member0;
            }
            ItemState kind;
            switch (c) {
                case '(': kind = ItemState.Member6; break;
                case ')': kind = ItemState.Member7; break;
                case '+': kind = ItemState.Member8; break;
                case '-': kind = ItemState.Member9; break;
                case '*': kind = ItemState.Member10; break;
                case '/': kind = ItemState.Member11; break;
                case ',': kind = ItemState.Member12; break;
                case '[': kind = ItemState.Member22; break;
                case ']': kind = ItemState.Member23; break;
                case '^': kind = ItemState.Member24; break;
                default: return ItemState.Member0;
            }
            i++;
            return kind;
        }

        private static bool IsDotted(Token2 token) {
            return token.Prefix != null && token.Prefix.IndexOf('.') >= 0;
        }

        /// <summary>
        /// The index of the bracket that closes the one at index, or -1 when it is not closed.
        /// </summary>
        private static int FindClose(Token2[] tokens, int index) {
            int depth = 0;
            for (int j = index; j < tokens.Length; j++) {
                ItemState kind = tokens[j].Kind;
                if (kind == ItemState.Member6 || kind == ItemState.Member22) {
                    depth++;
                }
                else if (kind == ItemState.Member7 || kind == ItemState.Member23) {
                    depth--;
                    if (depth == 0) {
                        return j;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The name chain that starts at index: its dotted names, then any subscripts and the
        /// dotted names after them ("Table[row].Column").
        /// </summary>
        public static TokenRange GetRange(Token2[] tokens, int index) {
            int last = index;
            while (last + 1 < tokens.Length && tokens[last + 1].Kind == ItemState.Member1 && IsDotted(tokens[last + 1])) {
                last++;
            }
            int end = last;
            while (end + 1 < tokens.Length) {
                Token2 next = tokens[end + 1];
                if (next.Kind == ItemState.Member22) {
                    int close = FindClose(tokens, end + 1);
                    if (close < 0) {
                        break;
                    }
                    end = close;
                }
                else if (next.Kind == ItemState.Member1 && IsDotted(next)) {
                    end++;
                }
                else {
                    break;
                }
            }
            return new TokenRange(index, last, end);
        }

        /// <summary>
        /// The reference that starts at startIdx, as a group: FirstIdx is startIdx, LastIdx the
        /// end of its name chain.
        /// </summary>
        public static BracketGroup GetGroup(Token2[] tokens, int startIdx) {
            return new BracketGroup(startIdx, GetRange(tokens, startIdx).EndIndex);
        }

        /// <summary>
        /// The comma-separated arguments inside the bracket of openKind at index, up to its closing
        /// bracket (or the end of the tokens when it is not closed). There is always at least one
        /// range: empty brackets give an empty one just after the opening bracket.
        /// </summary>
        public static TokenRange[] SplitArguments(Token2[] tokens, int index, ItemState openKind) {
            List<TokenRange> arguments = new List<TokenRange>();
            int depth = 0;
            int start = index + 1;
            int j = index + 1;
            for (; j < tokens.Length; j++) {
                ItemState kind = tokens[j].Kind;
                if (kind == ItemState.Member6 || kind == ItemState.Member22) {
                    depth++;
                }
                else if (kind == ItemState.Member7 || kind == ItemState.Member23) {
                    if (depth == 0) {
                        break;
                    }
                    depth--;
                }
                else if (kind == ItemState.Member12 && depth == 0) {
                    arguments.Add(new TokenRange(start, j - 1, j - 1));
                    start = j + 1;
                }
            }
            arguments.Add(new TokenRange(start, j - 1, j - 1));
            return arguments.ToArray();
        }

        /// <summary>
        /// The comma-separated groups inside the bracket of openKind at index. None when the token
        /// at index is not that bracket or the bracket is not closed.
        /// </summary>
        public static BracketGroup[] GetBracketGroups(Token2[] tokens, int index, ItemState openKind) {
            if (index >= tokens.Length || tokens[index].Kind != openKind || FindClose(tokens, index) < 0) {
                return new BracketGroup[0];
            }
            TokenRange[] arguments = SplitArguments(tokens, index, openKind);
            BracketGroup[] groups = new BracketGroup[arguments.Length];
            for (int n = 0; n < arguments.Length; n++) {
                groups[n] = new BracketGroup(arguments[n].StartIndex, arguments[n].EndIndex);
            }
            return groups;
        }

        /// <summary>
        /// Writes tokens[start..end] back as text: a member dot as ".", any other whitespace between
        /// tokens as one space, and nothing before the first token.
        /// </summary>
        public static string Render(Token2[] tokens, int start, int end) {
            return Write(tokens, start, end, false);
        }

        /// <summary>
        /// Like Render, but names are written without their backticks, as a name is looked up.
        /// Empty when start is past end.
        /// </summary>
        public static string JoinTokens(Token2[] tokens, int start, int end) {
            return Write(tokens, start, end, true);
        }

        private static string Write(Token2[] tokens, int start, int end, bool plainNames) {
            StringBuilder text = new StringBuilder();
            for (int n = start; n <= end && n < tokens.Length; n++) {
                Token2 token = tokens[n];
                if (n > start) {
                    if (IsDotted(token)) {
                        text.Append('.');
                    }
                    else if (!string.IsNullOrEmpty(token.Prefix)) {
                        text.Append(' ');
                    }
                }
                text.Append(plainNames && token.Kind == ItemState.Member1 ? token.Text : token.Render());
            }
            return text.ToString();
        }

        /// <summary>
        /// True when both arrays hold the same tokens: kind, text, number and member dot alike.
        /// Spacing is not compared.
        /// </summary>
        public static bool AreEquivalent(Token2[] first, Token2[] second) {
            if (first == null || second == null || first.Length != second.Length) {
                return false;
            }
            for (int n = 0; n < first.Length; n++) {
                Token2 a = first[n];
                Token2 b = second[n];
                if (a.Kind != b.Kind || !string.Equals(a.Text, b.Text, StringComparison.Ordinal) || IsDotted(a) != IsDotted(b)) {
                    return false;
                }
                if (!a.NumericValue.Equals(b.NumericValue)) {
                    return false;
                }
            }
            return true;
        }
    }
}
