/*
 * Declares two COM-visible enums with explicit values, so COM callers see fixed numbers for test
 * evaluation methods and test result modes.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Stats
{
    [ComVisible(true)]
    public enum TestEvaluationMethod
    {
        Best = 0,
        Last = 1,
        LastSucceeded = 2
    }

    [ComVisible(true)]
    public enum TestResultMode
    {
        TasWebPlayer = 0,
        LearnerDesktop = 1,
        History = 2,
        AdminTool = 3,
        Printing = 4
    }
}
