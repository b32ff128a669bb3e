/*
 * Checks a message and returns the first offending entry, or an empty string when none matches.
 * Contains entries match anywhere, Word entries only as whole words, StartsWith entries at a
 * word's start, with exceptions for "hello", a capitalized "Dick" and "bastard file".
 */
namespace JalsaLor.Maui.Services;

internal static class ProfanityFilter
{
    static readonly List<string> Contains = new List<string>
    {
        "ballsack", "bitch", "biatch", "blowjob", "blow job", "bollock", "bollok", "boner", "boob", "bugger", "buttplug",
        "clitoris", "cock", "coon", "cunt", "damn", "dildo", "dyke", "fag", "feck", "fellate", "fellatio", "felching",
        "fuck", "f u c k", "fudgepacker", "fudge packer", "Goddamn", "God damn", "jizz", "knobend", "knob end", "labia",
        "lmao", "lmfao", "nigger", "nigga", "omg", "penis", "piss", "scrotum", "shit", "s hit", "sh1t", "slut", "smegma",
        "twat", "vagina", "whore",
    };

    static readonly HashSet<string> Word = new HashSet<string>
    {
        "anal", "anus", "arse", "ass", "butt", "coon", "homo", "jerk", "muff", "poop", "prick", "pube", "pussy",
        "spunk", "tit", "turd", "wank",
    };

    static readonly List<string> StartsWith = new List<string>
    {
        "crap", "hell",
    };

    public static string CheckMessage(string? message)
    {
        string errorWord = string.Empty;
        if (message == null)
        {
            return errorWord;
        }

        // Every character outside a-z, digits included, becomes a space, so "F-U-C-K" becomes "f u
        // c k" and words split on punctuation.
        char[]? chars = message.ToLower().ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            if (chars[i] < 'a' || chars[i] > 'z')
            {
                chars[i] = ' ';
            }
        }

        string allLower = string.Join("", chars);
        string messageLower = message.ToLower();    // for the list's entries with digits, such as "sh1t"
        // The first listed entry found is returned; for example, "Sh1t!" is caught only through
        // messageLower, because allLower reads "sh t ".
        foreach (string s in Contains)
        {
            if (allLower.Contains(s) || messageLower.Contains(s))
            {
                return s;
            }
        }

        string[] words = allLower.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string word in words)
        {
            if (Word.Contains(word))
            {
                return word;
            }

            foreach (string startWord in StartsWith)
            {
                // For example, "hellish" and "crappy" are flagged; only the exact word "hello" is
                // exempt.
                if (word.StartsWith(startWord) && word != "hello") //hell not test
                {
                    return startWord;
                }
            }

            // Any word starting with "dick" is returned, except the exact word when the original
            // text has a capitalized "Dick" anywhere.
            if (word.StartsWith("dick"))
            {
                if (word == "dick")
                {
                    if (message.Contains("Dick")) //specific scouts
                    {
                        continue;
                    }
                }

                return word;
            }
        }

        // A separate pass lets "bastard" through when the next word is "file"; at the end or
        // before any other word it is returned.
        for (var i = 0; i < words.Length; i++)
        {
            if (words[i] == "bastard")
            {
                if (i < words.Length - 1 && words[i + 1] == "file")
                {
                    continue;
                }

                return "bastard";
            }
        }

        return string.Empty;
    }
}
