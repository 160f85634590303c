/*
 * Sends chat command replies that may exceed ChatUtil.MESSAGE_LIMIT. The text is cut at newlines,
 * and any line too long on its own is cut at spaces. When more than one part results, each is sent
 * as its own reply with an " (i/n)" suffix.
 */
using VampireCommandFramework;
using VAMP;
using VAMP.Utilities;

namespace CrimsonUtility.Utility;

public static class ChatUtility
{
    public static void ReplyWithPagination(ChatCommandContext ctx, string response)
    {
        // A reply that fits is sent unchanged, without a page suffix.
        if (response.Length <= ChatUtil.MESSAGE_LIMIT)
        {
            ctx.Reply(response);
            return;
        }

        // Split the message if it's too long
        var messageParts = SplitMessage(response, ChatUtil.MESSAGE_LIMIT);
        for (int i = 0; i < messageParts.Count; i++)
        {
            string pageIndicator = messageParts.Count > 1 ? $" ({i + 1}/{messageParts.Count})" : "";
            ctx.Reply(messageParts[i] + pageIndicator);
        }
    }

    /// <summary>
    /// Packs whole lines into parts of at most maxLength characters. The +1 in the check reserves
    /// room for the newline appended after each line, and TrimEnd removes the trailing one. Example
    /// with maxLength 10: "abc" gives "abc\n" (4 chars); "defgh" needs 4+5+1=10, not over 10, so
    /// the part becomes "abc\ndefgh". A further line "ij" needs 10+2+1=13, so "abc\ndefgh" is
    /// stored and "ij\n" starts the next part. Empty or null input gives no parts.
    /// </summary>
    private static List<string> SplitMessage(string message, int maxLength)
    {
        List<string> parts = new List<string>();
        if (string.IsNullOrEmpty(message))
            return parts;

        // Split by newlines first to preserve formatting
        string[] lines = message.Split('\n');
        string currentPart = "";

        foreach (var line in lines)
        {
            // If adding this line would exceed the limit, start a new part
            if (currentPart.Length + line.Length + 1 > maxLength)
            {
                if (!string.IsNullOrEmpty(currentPart))
                {
                    parts.Add(currentPart.TrimEnd());
                    currentPart = "";
                }

                // If a single line is too long, split by words
                if (line.Length > maxLength)
                {
                    // Pieces of an over-long line are added as finished parts; currentPart stays
                    // empty, so the next line starts a fresh part.
                    var wordWrappedLines = SplitLongLine(line, maxLength);
                    parts.AddRange(wordWrappedLines);
                }
                else
                {
                    currentPart = line + "\n";
                }
            }
            else
            {
                currentPart += line + "\n";
            }
        }

        // Add any remaining part
        if (!string.IsNullOrEmpty(currentPart))
            parts.Add(currentPart.TrimEnd());

        return parts;
    }

    /// <summary>
    /// Same packing as SplitMessage, with words joined by single spaces.
    /// </summary>
    private static List<string> SplitLongLine(string line, int maxLength)
    {
        List<string> parts = new List<string>();
        string[] words = line.Split(' ');
        string currentPart = "";

        foreach (var word in words)
        {
            if (currentPart.Length + word.Length + 1 > maxLength)
            {
                if (!string.IsNullOrEmpty(currentPart))
                {
                    parts.Add(currentPart.TrimEnd());
                    currentPart = "";
                }

                // If a single word is too long, just put it on its own line
                if (word.Length > maxLength)
                {
                    // A word longer than maxLength keeps only its first maxLength-3 characters
                    // followed by "..." so the result is exactly maxLength; the rest of the word
                    // is dropped.
                    parts.Add(word.Substring(0, maxLength - 3) + "...");
                }
                else
                {
                    currentPart = word + " ";
                }
            }
            else
            {
                currentPart += word + " ";
            }
        }

        if (!string.IsNullOrEmpty(currentPart))
            parts.Add(currentPart.TrimEnd());

        return parts;
    }
}
