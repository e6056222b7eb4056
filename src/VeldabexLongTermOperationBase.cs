/*
 * Tracks a long-running operation's progress as a value between Mininum and Maximum, with message
 * text and an optional step prefix, and reports it through a LongTermOperationFeedbackDelegate.
 * OnProgress calls back as not completed with the current Percent. OnFinish and OnError first push
 * the value to the maximum and turn step display off, then call back as completed at 100 with the
 * result or the exception. Every message passes through ProcessMessage.
 */
using System;
using WELRODOR.Utils;
using Veldabex.BizObjects;

[System.Runtime.InteropServices.ComVisible(true)]
public abstract class VeldabexLongTermOperationBase : LongTermOperationBase
{
    protected Mandator _mandator;
    protected AppUser _user;

    protected VeldabexLongTermOperationBase(Mandator mandator, AppUser user)
    {
        _mandator = mandator;
        _user = user;
    }

    private bool _displaySteps = false;
    public bool DisplaySteps
    {
        get { return _displaySteps; }
        set { _displaySteps = value; }
    }

    public int CurrentStep { get { return _currentStep; } set { _currentStep = value; } }
    private int _currentStep = 1;

    public int StepCount { get { return _stepCount; } set { _stepCount = value; } }
    private int _stepCount = 1;

    private int _mininum;
    public int Mininum { get { return _mininum; } set { if (_value < _mininum) _value = _mininum; _mininum = value; } }

    private int _maximum = 100;
    public int Maximum { get { return _maximum; } set { if (_value > _maximum) _value = _maximum; _maximum = value; } }

    private string _text = string.Empty;
    public string Text { get { return _text; } set { _text = value; } }

    private int _value;
    public int Value
    {
        get { return _value; }
        set { _value = value; }
    }

    /// <summary>
    /// Maps Value onto 0 to 100 within the range and truncates toward zero. For example, Mininum 0,
    /// Maximum 200 and Value 50 give 50 * 100 / 200 = 25.
    /// </summary>
    public int Percent
    {
        get { return (int)(((double)(_value - _mininum) * 100) / ((double)(_maximum - _mininum))); }
    }

    public void OnProgress(int value, string msg, LongTermOperationFeedbackDelegate ProgressDelegate)
    {
        _value = value;
        _text = ProcessMessage(msg);
        if (ProgressDelegate != null) ProgressDelegate(this, false /*Not completed*/, Percent, _text, null);
    }

    public void OnFinish(string msg, Object result, LongTermOperationFeedbackDelegate ProgressDelegate)
    {
        DisplaySteps = false;
        _text = ProcessMessage(msg);
        _value = _maximum;
        // A null result becomes an empty string, so on success the completed callback gets a
        // non-null result.
        if (result == null) result = string.Empty;
        if (ProgressDelegate != null) ProgressDelegate(this, true, 100, _text, result);
    }

    public void OnError(string msg, System.Exception exc, LongTermOperationFeedbackDelegate ProgressDelegate)
    {
        DisplaySteps = false;
        _text = ProcessMessage(msg);
        _value = _maximum;
        if (ProgressDelegate != null) ProgressDelegate(this, true, 100, _text, exc);
    }

    public string ProcessMessage(string msg)
    {
        string txt = (DisplaySteps) ? CreateStepString(CurrentStep) : "";

        // A leading colon marks a resource key: ":Some.Key" is looked up as "Some.Key" through the
        // user, and any other text is used as it is. msg must not be null, because StartsWith is
        // called on it.
        if (msg.StartsWith(":"))
            txt += _user.ResourceString(msg.Substring(1));
        else
            txt += msg;

        return txt;
    }

    public string CreateStepString(int step)
    {
        // The localized pattern gets the step as {0} and StepCount as {1}, for example step 2 of
        // 5.
        return string.Format(_user.ResourceStringWithSeparator("AdminTool.General.VeldabexLongTermOperationBase.Step"), step, StepCount);
    }
}
