/*
 * Immutable dotted sequence number such as 3.1.2, held as its original text, a leading number and
 * the remaining segments. TryParse validates and splits text. Equality and hashing use the text,
 * while CompareTo uses the numbers. Zero, Maximum and Unset are shared preset values.
 */
using System.Linq;

namespace StepDefinitions;

internal readonly struct SequenceNumber : System.IEquatable<SequenceNumber>
{
    private readonly int[] segments;

    private readonly int number;

    private readonly string text;

    /// <summary>
    /// Builds a plain number with no trailing segments; for example, 7 gives text 7, number 7 and
    /// an empty segment array.
    /// </summary>
    public SequenceNumber(int value)
    {
        text = value.ToString();
        number = value;
        segments = EmptySegments();
    }

    private SequenceNumber(string value, int leadingNumber, int[] trailingSegments)
    {
        text = value;
        number = leadingNumber;
        segments = trailingSegments;
    }

    public int Number()
    {
        return number;
    }

    public int[] Segments()
    {
        return segments;
    }

    public override string ToString()
    {
        return text;
    }

    /// <summary>
    /// When the leading numbers differ, the smaller one gives -1 only if the other has no segments
    /// or the segments agree over the shorter length; otherwise the result is 0. So 1.2 against 2
    /// or 2.2 gives -1, but 1.2 against 2.3 gives 0. With equal leading numbers, a plain number
    /// sorts before a dotted one (2 before 2.1), while two dotted ones such as 2.1 and 2.5 give 0.
    /// </summary>
    public int CompareTo(SequenceNumber other)
    {
        if (Number() < other.Number())
        {
            if (other.Segments().Length == 0)
            {
                return -1;
            }
            if (Segments().Length <= other.Segments().Length)
            {
                for (int i = 0; i < Segments().Length; i++)
                {
                    if (Segments()[i] != other.Segments()[i])
                    {
                        return 0;
                    }
                }
                return -1;
            }
            if (Segments().Length > other.Segments().Length)
            {
                for (int j = 0; j < other.Segments().Length; j++)
                {
                    if (other.Segments()[j] != Segments()[j])
                    {
                        return 0;
                    }
                }
                return -1;
            }
        }
        else
        {
            if (Number() > other.Number())
            {
                // The larger-number case reuses the branch above from the other side and flips the
                // sign.
                return -1 * other.CompareTo(this);
            }
            if (Segments().Length == 0 && other.Segments().Length != 0)
            {
                return -1;
            }
            if (other.Segments().Length == 0 && Segments().Length != 0)
            {
                return 1;
            }
        }
        return 0;
    }

    public static bool TryParse(string value, out SequenceNumber sequenceNumber, out string error)
    {
        // The pattern accepts only digit groups joined by single dots, so 3.1 passes but 3..1, .3
        // and 3a fail.
        if (string.IsNullOrEmpty(value) || !Pattern().IsMatch(value))
        {
            sequenceNumber = Unset();
            error = string.Format(AddInContexts.ResourceStrings.me(), value);
            return false;
        }
        string invalidSegment = null;
        int[] array = value.Split('.').Select(delegate (string segment)
        {
            // A run of digits can still overflow int. Such a segment is recorded once as the first
            // invalid one and stands as 0 until the error is returned, so 1.99999999999 fails
            // naming 99999999999.
            if (int.TryParse(segment, out var parsed))
            {
                return parsed;
            }
            if (invalidSegment == null)
            {
                invalidSegment = segment;
            }
            return 0;
        }).ToArray();
        if (invalidSegment != null)
        {
            sequenceNumber = Unset();
            error = string.Format(AddInContexts.ResourceStrings.mF(), value, invalidSegment, int.MaxValue);
            return false;
        }
        // For 3.1.2 this gives number 3 and segments 1 and 2, and the original text is kept as
        // given.
        int leadingNumber = array[0];
        int[] trailingSegments = array.Skip(1).ToArray();
        sequenceNumber = new SequenceNumber(value, leadingNumber, trailingSegments);
        error = null;
        return true;
    }

    public override bool Equals(object obj)
    {
        return obj is SequenceNumber other && Equals(other);
    }

    public bool Equals(SequenceNumber other)
    {
        // Equality compares text, so 1.01 and 1.1 differ even though both parse to the same
        // segments.
        return text == other.ToString();
    }

    public override int GetHashCode()
    {
        return text.GetHashCode();
    }

    private static int[] EmptySegments()
    {
        return emptySegments;
    }

    private static System.Text.RegularExpressions.Regex Pattern()
    {
        return pattern;
    }

    public static SequenceNumber Zero()
    {
        return zero;
    }

    public static SequenceNumber Maximum()
    {
        return maximum;
    }

    public static SequenceNumber Unset()
    {
        return unset;
    }

    /// <summary>
    /// Static fields initialize in textual order, so emptySegments must stay above the presets that
    /// read it through EmptySegments; placed below them, those presets would get a null segment
    /// array.
    /// </summary>
    private static readonly int[] emptySegments = new int[0];

    private static readonly System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex("^\\d+(\\.\\d+)*$", System.Text.RegularExpressions.RegexOptions.Compiled, System.TimeSpan.FromSeconds(5));

    private static readonly SequenceNumber zero = new SequenceNumber(0);

    private static readonly SequenceNumber maximum = new SequenceNumber(int.MaxValue);

    /// <summary>
    /// Unset carries number -1 and no segments, and it is what TryParse returns on failure.
    /// </summary>
    private static readonly SequenceNumber unset = new SequenceNumber(string.Empty, -1, EmptySegments());
}
