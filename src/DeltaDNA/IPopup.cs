/*
 * Popup contract with Prepare, which takes a configuration dictionary, plus Show and Close. Events
 * fire around preparing, showing and closing, and on dismissal or action. The last two events and
 * their On methods carry PopupEventArgs.
 */
namespace DeltaDNA
{
    using System;
    using System.Collections.Generic;

    public interface IPopup
    {
        event EventHandler BeforePrepare;
        event EventHandler AfterPrepare;
        event EventHandler BeforeShow;
        event EventHandler BeforeClose;
        event EventHandler AfterClose;
        event EventHandler<PopupEventArgs> Dismiss;
        event EventHandler<PopupEventArgs> Action;

        void Prepare(Dictionary<string, object> configuration);
        void Show();
        void Close();
        void OnDismiss(PopupEventArgs eventArgs);
        void OnAction(PopupEventArgs eventArgs);
    }
}
