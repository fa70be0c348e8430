// Replacement for fgCSVReader, the small CSV reader behind the game's A/B table: each line of a
// text, split into its fields, is handed to a callback with its index (the header is line 0).
// CsvHelper does the parsing.
using System.Collections.Generic;
using CsvHelper;

public static class fgCSVReader
{
    public delegate void ReadLineDelegate(int lineIndex, List<string> line);

    public static void LoadFromString(string text, ReadLineDelegate lineReader)
    {
        using (CsvReader reader = CsvReader.FromText(text, new CsvReaderOptions { HasHeader = false }))
        {
            for (int lineIndex = 0; reader.Read(); lineIndex++)
            {
                lineReader(lineIndex, new List<string>(reader.Current.ToArray()));
            }
        }
    }
}
