/*
 * Loads a localisation table from a CSV text asset into per-language lookups and returns text for
 * identifiers in the current or a given language. Init must run before any lookup. SetLanguage
 * must run before the one-argument GetText and HasIdentifier, because a null language id throws in
 * ContainsKey. Failed lookups log an error and return an "ERR" marker string instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LocMaster {
    private static string __language_id;

    /// <summary>
    /// Language code to (identifier to text).
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> __loc_strings;

    public static void Init(TextAsset lang_file) {
        __loc_strings = new Dictionary<string, Dictionary<string, string>>();

        string[,] grid = CSVReader.SplitCsvGrid(lang_file.text);

        // The first index 0 holds identifiers and index 1 is skipped; from 2 on, column 0 is the
        // language code, e.g. grid[0,1]="title", grid[2,0]="en", grid[2,1]="Play" gives "Play" for
        // "title" in "en".
        for(int i = 2; i < grid.GetLength(0); i++) {
            string lang_code = grid[i,0];

            if(lang_code != null && lang_code != string.Empty) {
                // Add throws on a repeated language code.
                __loc_strings.Add(lang_code, new Dictionary<string, string>());

                for(int j = 0; j < grid.GetLength(1); j++) {
                    // Column 0 is included, so a non-empty grid[0,0] maps to the language code
                    // itself.
                    if(grid[0,j] != null && grid[0,j] != string.Empty) {
                        // A null cell is stored as empty, which GetText later reports as
                        // EMPTY_STRING_ID.
                        __loc_strings[lang_code].Add(grid[0, j], (grid[i, j] == null ? string.Empty : grid[i, j]));
                    }
                }
            }
        }
    }

    public static void SetLanguage(string langID) {
        __language_id = langID;
    }

    public static string GetText(string identifier) {
        if(__loc_strings == null) {
            Debug.LogError("Loc File not initialised");
            return "ERR : INIT_LOC";
        }

        if(! __loc_strings.ContainsKey(__language_id)) {
            Debug.LogError("Missing Language ID : " + __language_id);
            return "ERR : MISSING_LANG [" + __language_id + "]";
        }

        if(! __loc_strings[__language_id].ContainsKey(identifier)) {
            Debug.LogError("Missing String Identifier : " + identifier);
            return "ERR : MISSING_STRING_ID [" + identifier + "]";
        }

        if(__loc_strings[__language_id][identifier] == string.Empty) {
            Debug.LogError("Empty String Identifier : " + identifier);
            return "ERR : EMPTY_STRING_ID [" + identifier + "] LANG [" + __language_id + "]";
        }

        return __loc_strings[__language_id][identifier];
    }

    /// <summary>
    /// Same checks as above, against an explicit language without changing the current one.
    /// </summary>
    public static string GetText(string lang_id, string identifier) {
        if(__loc_strings == null) {
            Debug.LogError("Loc File not initialised");
            return "ERR : INIT_LOC";
        }

        if(! __loc_strings.ContainsKey(lang_id)) {
            Debug.LogError("Missing Language ID : " + lang_id);
            return "ERR : MISSING_LANG [" + lang_id + "]";
        }

        if(! __loc_strings[lang_id].ContainsKey(identifier)) {
            Debug.LogError("Missing String Identifier : " + identifier);
            return "ERR : MISSING_STRING_ID [" + identifier + "]";
        }

        if(__loc_strings[lang_id][identifier] == string.Empty) {
            Debug.LogError("Empty String Identifier : " + identifier);
            return "ERR : EMPTY_STRING_ID [" + identifier + "] LANG [" + lang_id + "]";
        }

        return __loc_strings[lang_id][identifier];
    }

    /// <summary>
    /// Unlike GetText, this does not log, and it returns true for an identifier whose text is
    /// empty.
    /// </summary>
    public static bool HasIdentifier(string identifier) {
        if(__loc_strings == null) {
            return false;
        }

        if(! __loc_strings.ContainsKey(__language_id)) {
            return false;
        }

        if(! __loc_strings[__language_id].ContainsKey(identifier)) {
            return false;
        }

        return true;
    }
}
