/*
 * Checks ReplyWithPagination by splitting the printed output back into chat messages and comparing
 * them with the input, the page suffixes and ChatUtil.MESSAGE_LIMIT.
 */
using CrimsonUtility.Utility;
using VAMP.Utilities;
using VampireCommandFramework;

namespace CrimsonUtility.Tests;

public class ChatUtilityTests : PluginTest
{
    private string[] Reply(string response)
    {
        ChatUtility.ReplyWithPagination(new ChatCommandContext(), response);
        // The stub's Reply prints each message after the "[chat] " prefix, so splitting on it
        // yields one entry per message.
        return Output.ToString().Split("[chat] ", StringSplitOptions.RemoveEmptyEntries).Select(m => m.TrimEnd('\n')).ToArray();
    }

    [Fact]
    public void ShortTextIsOneMessage_LongTextIsPagedWithinTheLimit()
    {
        Assert.Equal(["a short reply"], Reply("a short reply"));
        Output.GetStringBuilder().Clear();

        // Each line is 48 characters, so 40 of them joined by newlines come to 1959, far over the
        // 508 limit.
        var lines = Enumerable.Range(0, 40).Select(i => $"line {i:D2} " + new string('x', 40)).ToArray();
        var parts = Reply(string.Join('\n', lines));

        Assert.True(parts.Length > 1);
        for (int i = 0; i < parts.Length; i++)
        {
            var suffix = $" ({i + 1}/{parts.Length})";
            Assert.EndsWith(suffix, parts[i]);
            Assert.True(parts[i].Length - suffix.Length <= ChatUtil.MESSAGE_LIMIT);
        }
        Assert.Equal(lines, string.Join('\n', parts.Select((p, i) => p[..^$" ({i + 1}/{parts.Length})".Length])).Split('\n'));
    }

    [Fact]
    public void WordLongerThanTheLimitIsCutWithAnEllipsis()
    {
        var word = new string('w', ChatUtil.MESSAGE_LIMIT + 20);

        var parts = Reply($"before {word} after");

        // Worked: the 528-character word keeps 505 characters plus three dots, 508 in all, and
        // takes a page of its own.
        Assert.Equal(["before (1/3)", word[..(ChatUtil.MESSAGE_LIMIT - 3)] + "... (2/3)", "after (3/3)"], parts);
    }
}
