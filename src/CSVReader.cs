using UnityEngine;
using System.Text.RegularExpressions;
using System.Linq;

public static class CSVReader
{
	/// <summary>
	/// Splits the csv text into a matrix.
	/// </summary>
	/// <returns>The csv grid.</returns>
	/// <param name="csvText">Csv text.</param>
	public static string[,] SplitCsvGrid(string csvText)
	{
		// Splitting on '\r' and '\n' separately turns each "\r\n" into an extra empty line, which
		// becomes an empty row in the grid.
		string[] lines = csvText.Split(new char[2]{'\r','\n'});
		int biggestWidth = 0;
		for (int i = 0; i < lines.Length; i++) 
		{
			// This first pass only finds the widest row so the grid can be sized.
			string[] splitLine = SplitCsvLine(lines[i]);
			biggestWidth = Mathf.Max (biggestWidth, splitLine.Length);
		}

		// The grid is indexed [column, row]; cells past a shorter row's last field stay null.
		string[,] outputGrid = new string[biggestWidth,lines.Length];
		for (int j = 0; j < lines.Length; j++)
		{
			string[] splitLine = SplitCsvLine(lines[j]);
			
			for (int z = 0; z < splitLine.Length; z++)
			{
				outputGrid[z,j] = splitLine[z];
				// Quoted fields keep their doubled quotes through the regex, so they are collapsed
				// here.
				outputGrid[z,j] = outputGrid[z,j].Replace("\"\"", "\"");
				outputGrid[z,j] = outputGrid[z,j].Replace("<r>", "\n");
			}
		}
		
		return outputGrid;
	}

	/// <summary>
	/// Splits a CSV formatted string into an array of fields.
	/// A missing trailing field is interpreted as an empty field.
	/// Fields containing a comma must be wrapped in double quotes.
	/// Double quotes within the field must be represented with two consecutive double quotes.
	/// </summary>
	public static string[] SplitCsvLine(string line)
	{
		// With ExplicitCapture only the named group x captures, so group 1 is the field text.
		return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line, @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)", System.Text.RegularExpressions.RegexOptions.ExplicitCapture) select m.Groups[1].Value).ToArray();
	}

}
