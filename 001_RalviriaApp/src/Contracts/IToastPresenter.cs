/*
 * Declares the toast kinds and a presenter that shows a message with up to two optional actions.
 */
namespace Ralviria.App.Contracts;

public enum ToastKind { Info, Alert }

/// <summary>Non-modal messages — Info/Alert toasts.</summary>
public interface IToastPresenter
{
    void Show(string message, ToastKind kind = ToastKind.Info, ToastAction? action = null, ToastAction? secondary = null);
}
