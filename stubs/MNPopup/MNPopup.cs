// Stand-in for the native popup MNPopup: the dialog prints its title, message and choices and keeps them; nothing is picked.
using System;
using System.Collections.Generic;

public class MNPopup
{
    private readonly string _title;
    private readonly string _message;
    private readonly List<KeyValuePair<string, Action>> _actions = new List<KeyValuePair<string, Action>>();
    private Action _onDismiss;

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
        foreach (var a in _actions) choices.Add(a.Key);
        Console.WriteLine("Popup: " + _title + " | " + _message + " [" + string.Join(" / ", choices) + "]");
    }
}
