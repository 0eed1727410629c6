namespace Parsing {
    using AddInContexts;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using App.Expressions2;
    using Csv;

    #region Structs
    /// <summary>
    /// Struct used to lex/parse and represent an elementary load input value string.
    /// </summary>
    /// <remarks>
    /// The Token must be able to represent the information required to construct an elementary
    /// load expression of the following variants:
    /// 
    ///  - Numeric constants, including the named constants Infinity, NaN, True, False,
    ///    Math.Epsilon, Math.E, Math.PI and Math.NaN.
    ///  - The "Nothing" input value indicator.
    ///  - Quoted strings.
    ///  - A property. The Token must not tokenize its value string, but otherwise, must simply
    ///    be able to represent a property by its "static" segment -- the non-variable portion
    ///    of its name.
    /// </remarks>
    internal readonly struct Token2 {

        /// <summary>
        /// Represents the numeric value associated with the Token. This field is
        /// only valid for numeric Token variants.
        /// </summary>
        private readonly double value;

        /// <summary>
        /// Represents the text associated with the Token, such as the static portion of the
        /// property name.
        /// </summary>
        private readonly string identifier;

        /// <summary>
        /// Represents the Variant of the token. The value of this field contains the token's
        /// primary logical meaning.
        /// </summary>
        private readonly ItemState tokenType;

        /// <summary>
        /// Represents the "prefix value" of the load input expression which the Token represents
        /// element of. This field determines that value.
        /// </summary>
        private readonly string className;

        /// <summary>
        /// Logical field which determines whether or not the identifier is rendered between
        /// backticks.
        /// </summary>
        private readonly bool quoted;

        /// <summary>
        /// Numeric fields default to NaN for non-numeric kinds. A parent reference uses negative
        /// infinity instead, which keeps it distinguishable by NumericValue.
        /// </summary>
        private Token2(string prefix, ItemState type, double val, string id, bool isQuoted = false) {
            this.tokenType = type;
            this.value = val;
            this.identifier = id;
            this.className = prefix;
            quoted = isQuoted;
        }

        public static Token2 Of(string prefix, ItemState type) {
            return new Token2(prefix, type, double.NaN, null, false);
        }

        public static Token2 Number(string prefix, double number, string text) {
            return new Token2(prefix, ItemState.Member2, number, text, false);
        }

        public static Token2 Identifier(string prefix, string name, bool isQuoted = false) {
            if (!isQuoted) {
                // Quoted identifiers keep their exact text. Unquoted ones are normalised the same
                // way as the parser input.
                name = NameParser.A(name);
            }
            return new Token2(prefix, ItemState.Member1, double.NaN, name, isQuoted);
        }

        public static Token2 Quoted(string prefix, string text) {
            return new Token2(prefix, ItemState.Member3, double.NaN, text, false);
        }

        public static Token2 Symbol(string prefix, string text) {
            return new Token2(prefix, ItemState.Member4, double.NaN, text, false);
        }

        public static Token2 ParentReference(string prefix, string text) {
            return new Token2(prefix, ItemState.Member5, double.NegativeInfinity, text, false);
        }

        public Token2 WithPrefix(string prefix) {
            return new Token2(prefix, Kind, NumericValue, Text, IsQuoted);
        }

        /// <summary>
        /// Parses the given input into tokens, appending them to the list. Returns an error
        /// message when the input is invalid, otherwise null.
        /// </summary>
        internal static string ParseInto(string input, List<Token2> tokens) {
            // The leading whitespace is kept as the prefix of the first token, so ToString can
            // rebuild the original spacing.
            string trimmed = input.TrimStart();
            string prefix = input.Substring(0, input.Length - trimmed.Length);
            string name = NameParser.A(trimmed);
            // The number is tried first, on the normalised name, so "1e3" or "  2.5" becomes a
            // number before any identifier handling. NumberStyles.Any also accepts thousands
            // separators and currency symbols in the invariant culture.
            if (double.TryParse(name, NumberStyles.Any, CultureInfo.InvariantCulture, out double number)) {
                tokens.Add(Number(prefix, number, name));
                return null;
            }
            // The comparison is on the untrimmed-end text, so trailing whitespace after "Nothing"
            // depends on NameComparer.A.
            if (NameComparer.A(trimmed, "Nothing")) {
                tokens.Add(Symbol(prefix, trimmed));
                return null;
            }
            // The first match wins, which is why the order of the numbers array matters.
            foreach (KnownConstant constant in numbers) {
                if (NameComparer.A(constant.Name, trimmed)) {
                    tokens.Add(Number(prefix, constant.Value, constant.Name));
                    return null;
                }
            }

            // An empty or all-whitespace input has no first character and gives no tokens. A
            // leading dot moves into the prefix so the tokenizer does not reject it as an empty
            // segment.
            if (trimmed.Length > 0 && trimmed[0] == '.') {
                trimmed = trimmed.Substring(1);
                prefix += ".";
                string rest = trimmed.TrimStart();
                prefix += trimmed.Substring(0, trimmed.Length - rest.Length);
            }

            bool first = true;
            TokenEnumerator enumerator = new Tokenizer(trimmed).Tokenize();
            try {
                while (enumerator.MoveNext()) {
                    (Token2 token, string problem) = enumerator.Current;
                    if (problem != null) {
                        // Tokens added before the problem stay in the list, so on error the list
                        // may be partly filled.
                        return problem;
                    }
                    // Only the first token takes the outer prefix. Later tokens keep the
                    // dot-and-whitespace prefix that the enumerator computed.
                    if (first) {
                        token = token.WithPrefix(prefix);
                    }
                    first = false;
                    tokens.Add(token);
                }
            }
            finally {
                enumerator.Dispose();
            }
            return null;
        }

        public double NumericValue {
            get { return value; }
        }

        public string Text {
            get { return identifier; }
        }

        public ItemState Kind {
            get { return tokenType; }
        }

        public string Prefix {
            get { return className; }
        }

        public bool IsQuoted {
            get { return quoted; }
        }

        internal string Render() {
            // Quoted text escapes embedded double quotes by doubling them, the same convention
            // used for backticks below.
            if (Kind == ItemState.Member3) {
                return "\"" + Text.Replace("\"", "\"\"") + "\"";
            }
            // Any token carrying text renders that text, so numbers keep their source spelling
            // (for example "Math.PI" rather than its digits).
            if (!string.IsNullOrEmpty(Text)) {
                if (IsQuoted) {
                    return "`" + Text.Replace("`", "``") + "`";
                }
                return Text;
            }
            // This is reached only for numbers built without text. They are written in invariant
            // culture so a decimal point never becomes a comma.
            if (Kind == ItemState.Member2) {
                return NumericValue.ToString(CultureInfo.InvariantCulture);
            }
            switch (Kind) {
                case ItemState.Member21:
                    return "&&";
                case ItemState.Member23:
                    return "]";
                case ItemState.Member22:
                    return "[";
                case ItemState.Member12:
                    return ",";
                case ItemState.Member11:
                    return "/";
                case ItemState.Member13:
                    return "==";
                case ItemState.Member16:
                    return ">";
                case ItemState.Member17:
                    return ">=";
                case ItemState.Member14:
                    return "<";
                case ItemState.Member15:
                    return "<=";
                case ItemState.Member9:
                    return "-";
                case ItemState.Member10:
                    return "*";
                case ItemState.Member18:
                    return "!";
                case ItemState.Member19:
                    return "!=";
                case ItemState.Member20:
                    return "||";
                case ItemState.Member7:
                    return ")";
                case ItemState.Member6:
                    return "(";
                case ItemState.Member8:
                    return "+";
                case ItemState.Member24:
                    return "^";
                default:
                    return string.Empty;
            }
        }

        public override string ToString() {
            // A default Token2 has a null Prefix, which differs from string.Empty, so the
            // concatenation branch is taken and null simply adds nothing.
            if (Prefix != string.Empty) {
                return Prefix + Render();
            }
            return Render();
        }

        /// <summary>
        /// Contains the static definitions of specific named numeric constants supported by the
        /// load input element parser.
        /// </summary>
        private static readonly KnownConstant[] numbers = new KnownConstant[]{
            // These numbers must be sorted in order such that those which are permutations of others
            // (E.g. PI is prefix of PIphant) always appear later in the array so they are not
            // accidentally matched by early prefix comparison. The ordering requirement must
            // occur at the level of the 'Name' field for a given index in this array.
            new KnownConstant("Infinity", double.PositiveInfinity),
            new KnownConstant("NaN", double.NaN),
            new KnownConstant("True", 1.0),
            new KnownConstant("False", 0.0),

            // These values are valid identifier names (without 'known' index) in the Math scope.
            new KnownConstant("Math.Epsilon", double.Epsilon),
            new KnownConstant("Math.E", Math.E),
            new KnownConstant("Math.PI", Math.PI),
            new KnownConstant("Math.NaN", double.NaN),
        };

        private readonly struct KnownConstant {

            public readonly string Name;

            public readonly double Value;

            public KnownConstant(string name, double value) {
                Name = name;
                Value = value;
            }
        }
    }

    /// <summary>
    /// Struct used to lex a fully qualified load input into its constituent element chunks.
    /// </summary>
    /// <remarks>
    /// The lexer is concerned with the following operations pertaining to parsing Load input
    /// expressions:
    ///  - Separating out standalone/explicit constants from property values in string form, e.g.
    ///    tokenizing '1' apart from '1.Something.2.Other'.
    /// </remarks>
    internal struct Tokenizer {

        private readonly string value;

        public Tokenizer(string val) {
            value = val;
        }

        public TokenEnumerator Tokenize() {
            return new TokenEnumerator(value);
        }
    }

    internal struct TokenEnumerator : IEnumerator<(Token2, string)> {

        private readonly string input;

        private int startOfNonWhiteSpace;
        private int endOfNonWhiteSpace;
        private int startOfNonProperty;
        private int endOfNonProperty;
        private int index;
        private int length;
        private bool checkForEnumValueAssignment;
        private string enumName;
        private string problem;
        private Token2 value;

        public TokenEnumerator(string val) {
            startOfNonWhiteSpace = -1;
            endOfNonWhiteSpace = -1;
            startOfNonProperty = -1;
            endOfNonProperty = -1;
            index = -1;
            length = 0;
            checkForEnumValueAssignment = false;
            enumName = string.Empty;
            problem = null;
            value = default;
            input = val;
        }

        /// <summary>
        /// Once a problem is set, Current always reports it with a default token, and MoveNext
        /// returns false from then on.
        /// </summary>
        public (Token2, string) Current { get => this.problem != null ? (default, this.problem) : (this.value, null); }

        object IEnumerator.Current {
            get => Current;
        }

        public bool MoveNext() {
            if (problem != null) {
                return false;
            }
            // After the scan ends, index equals the input length, so further calls end at once.
            if (index >= input.Length) {
                return false;
            }

            // The scan runs one character past the previous token, so each call resumes right
            // after the last dot or at the start of the input.
            while (++index < input.Length) {
                char c = input[index];
                if (c == '.') {
                    // A dot with no non-whitespace characters before it, such as a leading dot or
                    // "a..b", has no chunk to end, so it is reported as a problem rather than
                    // producing an empty token.
                    if (endOfNonProperty == -1) {
                        problem = $"Invalid '.' character found at index {index} in load value {input}";
                        return true;
                    }
                    // Advance runs before length is incremented, so the enum checks in Advance see
                    // the zero-based position of the chunk being ended. In "Enum.Color.Red",
                    // "Color" is seen at length 1 and "Red" at length 2.
                    Advance();
                    length++;
                    // The next chunk's prefix begins just after the last non-whitespace character,
                    // so it keeps the dot and any whitespace that followed it.
                    startOfNonWhiteSpace = endOfNonProperty + 1;
                    startOfNonProperty = -1; endOfNonProperty = -1; endOfNonWhiteSpace = -1;
                    return true;
                }
                else if (char.IsWhiteSpace(c)) {
                    // Skip over leading whitespace characters, but do not involve such whitespace
                    // in the chunk grabbing code below (but also don't outright reject the value).
                    if (startOfNonWhiteSpace == -1) {
                        // Leading whitespace is recorded only before any chunk character is seen.
                        // Whitespace inside or after a chunk does not move the prefix start.
                        if (endOfNonProperty == -1) {
                            startOfNonWhiteSpace = index; // Trim leading whitespace.
                        }
                    }
                    continue;
                }

                if (startOfNonProperty == -1) {
                    // Set to one before the first chunk character, so the prefix substring in
                    // Advance covers everything from its start up to the chunk, including the dot.
                    startOfNonProperty = index - 1;
                }
                if (endOfNonWhiteSpace == -1) {
                    endOfNonWhiteSpace = index;
                }
                endOfNonProperty = index;
            }

            // The final chunk has no trailing dot, so it is emitted here. Trailing whitespace
            // alone yields no token.
            if (endOfNonProperty != -1) {
                Advance();
                return true;
            }
            return false;
        }

        private void Advance() {
            string chunk = input.Substring(endOfNonWhiteSpace, (endOfNonProperty - endOfNonWhiteSpace) + 1);
            string prefix = string.Empty;
            if (startOfNonWhiteSpace != -1) {
                prefix = input.Substring(startOfNonWhiteSpace, (startOfNonProperty - startOfNonWhiteSpace) + 1);
            }
            chunk = chunk.Trim();

            // Within "Enum.X.Y", the second segment only records the enum type name. This call
            // leaves value unchanged, so MoveNext still returns true and the caller sees the
            // previous value again.
            if (checkForEnumValueAssignment && length == 1) {
                enumName = chunk;
                return;
            }
            else if (checkForEnumValueAssignment && length == 2) {
                string enumValueName = chunk;
                try {
                    System.Reflection.Assembly dorvetecEnumsAssembly = System.Reflection.Assembly.Load("Dorvetec.Enums");
                    // A missing assembly or type throws and lands in the catch below, so every
                    // lookup failure gives the same message.
                    Type dorvetecEnum = dorvetecEnumsAssembly.GetType($"Dorvetec.DorvetecEnums.{enumName}", throwOnError: true, ignoreCase: true);
                    if (dorvetecEnum != null) {
                        string[] enumKeys = Enum.GetNames(dorvetecEnum);
                        // The cast assumes an int-backed enum. Another underlying type throws here
                        // and is also reported through the catch.
                        int[] enumValues = (int[])Enum.GetValues(dorvetecEnum);
                        int index = 0;
                        foreach (string enumNameCur in enumKeys) {
                            if (NameComparer.a(enumNameCur, enumValueName)) {
                                string SetPrefix = string.Empty;
                                // The whole input text is stored as the token text, so Render
                                // reproduces the original "Enum.X.Y" instead of the numeric value.
                                this.value = Token2.Number(SetPrefix, enumValues[index], input);
                                return;
                            }
                            ++index;
                        }
                    }

                    this.problem = ResourceStrings.nx();
                }
                catch {
                    problem = ResourceStrings.nx();
                }
                return;
            }
            else if (length == 0 && NameComparer.A(chunk, "ParentObject")) {
                this.value = Token2.ParentReference(prefix, chunk);
                this.checkForEnumValueAssignment = false;
                return;
            }
            else if (length == 0 && NameComparer.A(chunk, "Enum")) {
                this.checkForEnumValueAssignment = true;
                return;
            }

            // The chunk is not validated further here. Token2.Identifier only normalises the name.
            this.value = Token2.Identifier(prefix, chunk, false);
        }

        /// <summary>
        /// This restores the constructor's state. Input is readonly and unchanged, so enumeration
        /// can restart from the beginning.
        /// </summary>
        public void Reset() {
            startOfNonWhiteSpace = -1;
            startOfNonProperty = -1;
            endOfNonWhiteSpace = -1;
            endOfNonProperty = -1;
            index = -1;
            length = 0;
            checkForEnumValueAssignment = false;
            enumName = string.Empty;
            value = default;
            problem = null;
        }

        public void Dispose() {
        }
    }
    #endregion
}
