/*
 * Hands scripting event handlers the StreamWriter they write to; it is set once in the constructor
 * and cannot be replaced later.
 */
using System;
using System.IO;

namespace SqlScripDBLogic
{
    public class ScriptingEventArgs : EventArgs
    {
        public ScriptingEventArgs(StreamWriter streamWriter)
        {
            StreamWriter = streamWriter;
        }

        public StreamWriter StreamWriter
        {
            get;
            private set;
        }
    }
}
