using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

/// <summary>
/// The ResolvedText fields are computed in the static initializer, in declaration order. Each one
/// reads the RawSequence field declared just above it. Moving a ResolvedText field above its
/// RawSequence field would pass null to DecodeText. Any exception thrown while decoding surfaces as
/// a TypeInitializationException on first use of the class.
/// </summary>
public class TextCatalog
{
	public static string RawSequence01 = "73 3 67 55 4 67 59 6 77 97 1 95 54 2 60 105 3 103 50 4 62 16 6 34 54 2 60 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116";

	public static string ResolvedText01 = DecodeText(RawSequence01);

	public static string RawSequence02 = "34 2 40 101 3 95 109 5 124 111 1 109 54 2 60 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116";

	public static string ResolvedText02 = DecodeText(RawSequence02);

	public static string RawSequence03 = "38 2 44 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116 29 2 35";

	public static string ResolvedText03 = DecodeText(RawSequence03);

	public static string RawSequence04 = "16 2 22 16 4 28 16 6 34 91 1 89";

	public static string ResolvedText04 = DecodeText(RawSequence04);

	public static string RawSequence05 = "93 3 87 16 4 28 16 6 34";

	public static string ResolvedText05 = DecodeText(RawSequence05);

	public static string RawSequence06 = "77 3 71 105 5 120 99 1 97 57 2 63 111 3 105 115 5 130 111 1 109 51 2 57 58 4 70 46 6 64 87 1 85 105 3 103 55 4 67 50 6 68 111 1 109 119 3 113 115 5 130 46 2 52";

	public static string ResolvedText06 = DecodeText(RawSequence06);

	public static string RawSequence07 = "83 3 77 111 5 126 51 2 57 58 4 70 119 5 134 97 1 95 57 2 63 101 3 95";

	public static string ResolvedText07 = DecodeText(RawSequence07);

	public static string RawSequence08 = "38 2 44 111 3 105 99 5 114 107 1 105";

	public static string ResolvedText08 = DecodeText(RawSequence08);

	public static string RawSequence09 = "77 3 71 105 5 120 99 1 97 57 2 63 111 3 105 115 5 130 111 1 109 51 2 57 58 4 70 46 6 64 87 1 85 105 3 103 55 4 67 50 6 68 111 1 109 119 3 113 115 5 130 46 2 52";

	public static string ResolvedText09 = DecodeText(RawSequence09);

	public static string RawSequence10 = "83 3 77 111 5 126 51 2 57 58 4 70 119 5 134 97 1 95 57 2 63 101 3 95";

	public static string ResolvedText10 = DecodeText(RawSequence10);

	public static string RawSequence11 = "38 2 44 111 3 105 99 5 114 107 1 105";

	public static string ResolvedText11 = DecodeText(RawSequence11);

	public static string RawSequence12 = "38 2 44 111 3 105 99 5 114 107 1 105";

	public static string ResolvedText12 = DecodeText(RawSequence12);

	public static string RawSequence13 = "83 3 77 121 5 136 55 2 61 99 3 93 83 5 98 101 1 101 57 2 63 59 4 71 105 5 120 99 1 97 101 3 95 115 5 130 67 1 65 111 3 105 55 4 67 58 6 76 57 2 63 111 3 105 54 4 66 23 6 41 41 2 47 83 3 77 87 5 102 69 1 67 40 2 46 117 3 111 49 4 61 75 5 90 101 1 101 121 3 115 23 4 35 60 6 78 109 1 107 54 2 60";

	public static string ResolvedText13 = DecodeText(RawSequence13);

	public static string RawSequence14 = "83 3 77 105 5 120 103 1 101 55 2 61 97 3 91 58 4 70 117 5 132 57 2 63 101 3 95";

	public static string ResolvedText14 = DecodeText(RawSequence14);

	public static string RawSequence15 = "52 2 58 58 4 70 58 6 76 56 2 62 29 4 41 47 5 62 47 1 45 119 3 113 119 5 134 119 1 117 23 2 29 119 3 113 51 5 66 23 2 29 111 3 105 57 4 69 103 5 118 47 1 45 25 2 31 24 4 36 24 6 42 24 2 30 47 3 41 24 4 36 57 5 72 47 1 45 60 2 66 109 3 103 54 4 66 50 6 68 115 1 113 105 3 103 103 5 118 35 1 33";

	public static string ResolvedText15 = DecodeText(RawSequence15);

	public static string RawSequence16 = "107 3 101 101 5 116 121 1 119 115 3 109 47 5 62 107 1 105 101 3 95 121 5 136";

	public static string ResolvedText16 = DecodeText(RawSequence16);

	public static string RawSequence17 = "58 2 64 121 3 115 56 4 68 101 5 116";

	public static string ResolvedText17 = DecodeText(RawSequence17);

	public static string RawSequence18 = "56 2 62 57 4 69 111 5 126 50 2 56 117 3 111 99 5 114 58 2 64";

	public static string ResolvedText18 = DecodeText(RawSequence18);

	public static string RawSequence19 = "59 2 65 101 3 95 57 4 69 115 5 130 105 1 103 111 3 105 55 4 67";

	public static string ResolvedText19 = DecodeText(RawSequence19);

	public static string RawSequence20 = "119 3 113 111 5 126 57 2 63 107 3 101 115 5 130 58 2 64 97 3 91 58 4 70 105 5 120 111 1 109 55 2 61 111 3 105 55 4 67 54 6 72 121 1 119";

	public static string ResolvedText20 = DecodeText(RawSequence20);

	public static string RawSequence21 = "101 3 95 60 4 72 56 6 74 105 1 103 57 2 63 101 3 95 115 5 130";

	public static string ResolvedText21 = DecodeText(RawSequence21);

	public static string RawSequence22 = "50 2 56 101 3 95 45 5 60 34 2 40 69 3 63";

	public static string ResolvedText22 = DecodeText(RawSequence22);

	public static string RawSequence23 = "50 2 56 101 3 95 109 5 124 111 1 109";

	public static string ResolvedText23 = DecodeText(RawSequence23);

	public static string RawSequence24 = "117 3 111 55 4 67 54 6 72 105 1 103 109 3 103 105 5 120 58 2 64 101 3 95 50 4 62";

	public static string ResolvedText24 = DecodeText(RawSequence24);

	public static string RawSequence25 = "58 2 64 105 3 103 109 5 124 101 1 101 54 2 60 105 3 103 109 5 124 105 1 103 58 2 64 101 3 95 50 4 62";

	public static string ResolvedText25 = DecodeText(RawSequence25);

	public static string RawSequence26 = "41 2 47 69 3 63 73 5 88 39 2 45 75 3 69 69 5 84 16 2 22 83 3 77 79 5 94 35 2 41 42 4 54 87 5 102 65 1 63 41 2 47 69 3 63 16 4 28 69 5 84 39 2 45 71 3 65 73 5 88 39 2 45 69 3 63 69 5 84 41 2 47 73 3 67 39 4 51 71 5 86";

	public static string ResolvedText26 = DecodeText(RawSequence26);

	public static string RawSequence27 = "77 3 71 105 5 120 99 1 97 57 2 63 111 3 105 115 5 130 111 1 109 51 2 57 58 4 70 46 6 64 87 1 85 105 3 103 55 4 67 50 6 68 111 1 109 119 3 113 115 5 130 46 2 52";

	public static string ResolvedText27 = DecodeText(RawSequence27);

	public static string RawSequence28 = "83 3 77 111 5 126 51 2 57 58 4 70 119 5 134 97 1 95 57 2 63 101 3 95";

	public static string ResolvedText28 = DecodeText(RawSequence28);

	public static string RawSequence29 = "43 2 49 97 3 91 54 4 66 117 5 132 101 1 101";

	public static string ResolvedText29 = DecodeText(RawSequence29);

	public static string RawSequence30 = "83 3 77 111 5 126 51 2 57 58 4 70 119 5 134 97 1 95 57 2 63 101 3 95";

	public static string ResolvedText30 = DecodeText(RawSequence30);

	public static string RawSequence31 = "41 2 47 83 3 77 87 5 102 69 1 67 46 2 52";

	public static string ResolvedText31 = DecodeText(RawSequence31);

	public static string RawSequence32 = "38 2 44 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116";

	public static string ResolvedText32 = DecodeText(RawSequence32);

	public static string RawSequence33 = "83 3 77 83 5 98 71 1 69 38 2 44 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116 23 2 29 54 4 66 105 5 120 99 1 97";

	public static string ResolvedText33 = DecodeText(RawSequence33);

	public TextCatalog()
	{
	}

	/// <summary>
	/// Builds a string from space-separated integer triples, one character per triple. An empty
	/// input splits into a single empty part, so the index lookup fails. A non-numeric part makes
	/// the Conversions calls throw.
	/// </summary>
	public static string DecodeText(string e)
	{
		string text = string.Empty;
		double piApprox = 3.1415;
		// Splitting on single spaces means that doubled or trailing spaces produce empty parts,
		// and those fail to convert.
		string[] parts = e.Split(new char[]
		{
			' '
		});
		int upperBound = parts.GetUpperBound(0);
		// Each entry is a triple: a value, a multiplier selector and a branch selector. The part
		// count must be a multiple of three, or reading parts[index + 1] or parts[index + 2]
		// throws IndexOutOfRangeException.
		for (int index = 0; index <= upperBound; index = checked(index + 3))
		{
			// The year and month factors cancel, and Math.Round(3.1415) is 3. So this in effect
			// tests whether the third value divided by 3 equals 11 * 3, that is, whether it is 99.
			if ((double)Conversions.ToInteger(parts[index + 2]) / (double)((int)Math.Round(piApprox)) / (double)DateAndTime.Year(DateAndTime.Now) * (double)DateAndTime.Year(DateAndTime.Now) == 11.0 * (double)((int)Math.Round(piApprox)) * (double)DateAndTime.Month(DateAndTime.Now) / (double)DateAndTime.Month(DateAndTime.Now))
			{
				// In this branch 255 is added before the multiplier is applied, and ChrW is used.
				// For example, 10 with selector 4 gives ChrW((10 + 255) * 2) = ChrW(530).
				text = text + Conversions.ToString(Strings.ChrW(checked((int)Math.Round(Conversions.ToDouble(parts[index]) + 255.0) * TextCatalog.GetParityFactor(Conversions.ToInteger(parts[index + 1])))));
			}
			else
			{
				// In this branch the value is used as is and passed to Chr. For example, 10 with
				// selector 4 gives Chr(20). Chr depends on the current code page and can throw for
				// results outside its range.
				text = text + Conversions.ToString(Strings.Chr(checked(Conversions.ToInteger(parts[index]) * TextCatalog.GetParityFactor(Conversions.ToInteger(parts[index + 1])))));
			}
		}
		return text;
	}

	/// <summary>
	/// Returns 2 when e is even and 1 when it is odd. For example, 4 gives 2 and 3 gives 1. The
	/// check compares e / 2.0 with its rounded value, so it also works for negative e.
	/// </summary>
	public static int GetParityFactor(int e)
	{
		return Conversions.ToInteger(Interaction.IIf(e / 2.0 == (double)((int)Math.Round(e / 2.0)), 2, 1));
	}
}
