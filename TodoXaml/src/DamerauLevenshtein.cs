/*
 * Computes the optimal string alignment form of Damerau-Levenshtein distance: the fewest
 * single-character insertions, deletions, substitutions or adjacent transpositions that turn one
 * string into the other. The extension method only forwards to the static method, which fills a
 * dynamic-programming table and returns its bottom-right cell.
 */
using System;

namespace TodoXaml
{
	public static class DamerauLevenshtein
	{
		public static int DamerauLevenshteinDistanceTo(this string @string, string targetString)
		{
			return DamerauLevenshteinDistance(@string, targetString);
		}

		public static int DamerauLevenshteinDistance(string string1, string string2)
		{
			// Null and empty are treated alike, so the distance is the other string's length, or 0
			// when both are empty.
			if (string.IsNullOrEmpty(string1))
			{
				if (!string.IsNullOrEmpty(string2))
					return string2.Length;

				return 0;
			}

			if (string.IsNullOrEmpty(string2))
			{
				if (!string.IsNullOrEmpty(string1))
					return string1.Length;

				return 0;
			}

			var length1 = string1.Length;
			var length2 = string2.Length;

			// Cell [i, j] holds the distance between the first i characters of string1 and the
			// first j characters of string2.
			var d = new int[length1 + 1, length2 + 1];

			for (var i = 0; i <= d.GetUpperBound(0); i++)
				d[i, 0] = i;

			for (var i = 0; i <= d.GetUpperBound(1); i++)
				d[0, i] = i;

			for (var i = 1; i <= d.GetUpperBound(0); i++)
			{
				for (var j = 1; j <= d.GetUpperBound(1); j++)
				{
					int cost;
					if (string1[i - 1] == string2[j - 1])
						cost = 0;
					else
						cost = 1;

					var vertical = d[i - 1, j] + 1;
					var horizontal = d[i, j - 1] + 1;
					var diagonal = d[i - 1, j - 1] + cost;
					d[i, j] = Math.Min(vertical, Math.Min(horizontal, diagonal));

					// A swap of two adjacent characters counts as one edit. For "ab" to "ba",
					// every other route to d[2,2] costs 2, but d[0,0] + 1 gives 1.
					if (i > 1 && j > 1 && string1[i - 1] == string2[j - 2] && string1[i - 2] == string2[j - 1])
						d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + cost);
				}
			}
			return d[d.GetUpperBound(0), d.GetUpperBound(1)];
		}
	}
}
