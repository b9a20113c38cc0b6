/*
 * Carries a progress message with its position out of a total; Stop starts false and is the one
 * field a handler can change.
 */
using System;

namespace SqlScripDBLogic
{
    public class SQLScriptProgressEventArgs : EventArgs
    {
        public readonly string Message;
        public readonly int TotalCount;
        public readonly int CurrentIndex;
        public bool Stop;
        public SQLScriptProgressEventArgs(string message, int currentIndex, int totalCount)
        {
            CurrentIndex = currentIndex;
            Message = message;
            TotalCount = totalCount;
            Stop = false;
        }
    }
}
