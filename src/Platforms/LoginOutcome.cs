/*
 * Carries the result of a login attempt as a success flag plus a message.
 */
namespace Accountmanager.Platforms;

public sealed record LoginOutcome(bool Ok, string Message, bool NeedsSessionCapture = false)
{
    public static LoginOutcome Success(string message) => new(true, message);
    public static LoginOutcome Fail(string message) => new(false, message);
    /// <summary>
    /// Counts as a failure (Ok false) but sets NeedsSessionCapture; it is the only factory that
    /// does.
    /// </summary>
    public static LoginOutcome CaptureNeeded(string message) => new(false, message, NeedsSessionCapture: true);
}
