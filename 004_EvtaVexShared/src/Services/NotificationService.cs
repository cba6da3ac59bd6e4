/*
 * Keeps one visible message and one pending confirmation prompt, raising OnChange after each
 * change so listeners can re-render. Showing any message kind clears the other three. The Ask
 * methods return a task that completes when RespondToConfirmation or Clear runs.
 */
namespace EvtaVex.Shared.Services;

public class NotificationService
{
    /// <summary>
    /// Pending confirmation's completion source; null when no prompt is open.
    /// </summary>
    private TaskCompletionSource<bool>? _confirmationTcs;

    public string? SuccessMessage { get; private set; }
    public string? WarningMessage { get; private set; }
    public string? ErrorMessage { get; private set; }
    public string? InfoMessage { get; private set; }

    public bool ShowConfirmation { get; private set; }
    public string? ConfirmationMessage { get; private set; }
    public string? ConfirmationWord { get; private set; } // null → basit onay (Evet/Hayır); dolu → yazarak onay

    public event Action? OnChange;

    /// <summary>
    /// Each Show method leaves any open confirmation untouched.
    /// </summary>
    public void ShowSuccess(string message)
    {
        SuccessMessage = message;
        WarningMessage = null;
        ErrorMessage = null;
        InfoMessage = null;
        OnChange?.Invoke();
    }

    public void ShowWarning(string message)
    {
        WarningMessage = message;
        SuccessMessage = null;
        ErrorMessage = null;
        InfoMessage = null;
        OnChange?.Invoke();
    }

    public void ShowError(string message)
    {
        ErrorMessage = message;
        SuccessMessage = null;
        WarningMessage = null;
        InfoMessage = null;
        OnChange?.Invoke();
    }

    public void ShowInfo(string message)
    {
        InfoMessage = message;
        SuccessMessage = null;
        WarningMessage = null;
        ErrorMessage = null;
        OnChange?.Invoke();
    }

    /// <summary>Basit onay — Evet/Hayır.</summary>
    public Task<bool> AskConfirmationAsync(string message)
    {
        ConfirmationMessage = message;
        ConfirmationWord = null;
        ShowConfirmation = true;
        // The returned task stays pending until RespondToConfirmation gives the answer or Clear
        // resolves it as false.
        _confirmationTcs = new TaskCompletionSource<bool>();
        OnChange?.Invoke();
        return _confirmationTcs.Task;
    }

    /// <summary>
    /// Yüksek riskli onay — kullanıcının <paramref name="expectedWord"/> kelimesini yazması beklenir.
    /// Toplu silme gibi geri alınmaz eylemler için.
    /// </summary>
    public Task<bool> AskTypedConfirmationAsync(string message, string expectedWord)
    {
        ConfirmationMessage = message;
        ConfirmationWord = expectedWord;
        ShowConfirmation = true;
        _confirmationTcs = new TaskCompletionSource<bool>();
        OnChange?.Invoke();
        return _confirmationTcs.Task;
    }

    public void RespondToConfirmation(bool result)
    {
        // The source is detached before Clear, because Clear would otherwise complete it with
        // false first and the later TrySetResult(result) would be ignored, turning a yes into
        // false.
        var tcs = _confirmationTcs;
        _confirmationTcs = null;
        Clear();
        tcs?.TrySetResult(result);
    }

    /// <summary>
    /// These two don't raise OnChange, so listeners see the change only on their next render.
    /// </summary>
    public void ClearSuccess() => SuccessMessage = null;
    public void ClearInfo() => InfoMessage = null;

    public void Clear()
    {
        SuccessMessage = null;
        WarningMessage = null;
        ErrorMessage = null;
        InfoMessage = null;
        // Closing while a prompt is open answers it false, so awaiting callers don't wait forever.
        _confirmationTcs?.TrySetResult(false);
        ShowConfirmation = false;
        ConfirmationMessage = null;
        ConfirmationWord = null;
        _confirmationTcs = null;
        OnChange?.Invoke();
    }
}
