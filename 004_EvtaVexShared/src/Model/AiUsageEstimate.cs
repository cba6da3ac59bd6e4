/*
 * Estimates how many AI messages a remaining token budget allows, from fixed average input and
 * output sizes per message.
 */
namespace EvtaVex.Shared.Model;

public static class AiUsageEstimate
{
    public const int AvgInputTokensPerMessage = 2000;
    public const int AvgOutputTokensPerMessage = 600;

    /// <summary>
    /// Integer division truncates each quotient and the smaller one wins, e.g. 10000 input and 1200
    /// output tokens give min(5, 2) = 2 messages.
    /// </summary>
    public static int ApproxMessages(long remainingInput, long remainingOutput) =>
        (int)Math.Min(remainingInput / AvgInputTokensPerMessage, remainingOutput / AvgOutputTokensPerMessage);

    public static int ApproxMessages(AiTokenPackage package) =>
        ApproxMessages(package.InputTokens, package.OutputTokens);
}
