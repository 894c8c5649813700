// Stand-in for the native popup MNPopup: the dialog prints its title, message and numbered choices; the player answers it.
using System;
using System.Collections.Generic;

public class MNPopup
{
    private readonly string _title;
    private readonly string _message;
    private readonly List<KeyValuePair<string, Action>> _actions = new List<KeyValuePair<string, Action>>();
    private Action _onDismiss;

    // The popup on screen until it is answered.
    private static MNPopup __showing;

    public MNPopup(string title, string message)
    {
        _title = title;
        _message = message;
    }

    public void AddAction(string title, Action callback) => _actions.Add(new KeyValuePair<string, Action>(title, callback));

    public void AddDismissListener(Action callback) => _onDismiss += callback;

    public void Show()
    {
        var choices = new List<string>();
        foreach (var a in _actions) choices.Add(choices.Count + 1 + " " + a.Key);
        Console.WriteLine("Popup: " + _title + " | " + _message + " [" + string.Join(" / ", choices) + "]");
        __showing = this;
    }

    /// <summary>Answers the popup on screen: 1..n runs that action, 0 dismisses it. False if none is showing or no such action.</summary>
    public static bool Answer(int choice)
    {
        MNPopup popup = __showing;
        if (popup == null || choice < 0 || choice > popup._actions.Count) return false;
        __showing = null;
        if (choice == 0) popup._onDismiss?.Invoke();
        else popup._actions[choice - 1].Value?.Invoke();
        return true;
    }
}
