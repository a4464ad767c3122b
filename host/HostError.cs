// A typed command that cannot be done: the host prints it and reads on.
using System;

namespace Host
{
    public class HostError : Exception
    {
        public HostError(string message) : base(message)
        {
        }
    }
}
