/*
 * Passes the index of a separate stream part, fixed at construction, to the part start and end
 * handlers.
 */
using System;

namespace SqlScripDBLogic
{
    public class SeparateStreamEventArgs : EventArgs
    {
        public readonly int PartIndex;

        public SeparateStreamEventArgs(int partIndex)
        {
            PartIndex = partIndex;
        }
    }
}
