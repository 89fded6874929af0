/*
 * Flags player text that matches any line of a word list loaded into case-insensitive regular
 * expressions. Start builds the list from the assigned text asset. IsBadString then tests input
 * against each expression in turn.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityCommon.Singleton;
using System.Collections.Generic;

using UnityEngine;

namespace UnityCommon
{

public class WordFilter : SingletonBehaviour<WordFilter> {
    private List<Regex> patterns;
    public TextAsset wordsFile;

    private void Start() {
        patterns = new List<Regex>();
        StringReader reader = new StringReader(wordsFile.text);

        string line;
        while ((line = reader.ReadLine()) != null) {
            // Each line is used as a regular expression. A blank line is skipped, since its empty
            // pattern would match every string.
            if (string.IsNullOrWhiteSpace(line)) {
                continue;
            }
            patterns.Add(new Regex(line, RegexOptions.Singleline | RegexOptions.IgnoreCase));
        }
    }

    public bool IsBadString(string words) {
        // Before Start has run, and for null input, the result is always false.
        if (patterns != null && words != null) {
            foreach (var item in patterns)
            {
                if(item != null)
                { 
                    if (item.IsMatch(words))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}

}
