/*
 * An Exception subclass whose only constructor passes its message on to the base class.
 */
using System;

namespace UFE_DramedorFrontEnd.Thread
{
    public class ThreadException : Exception
    {
        public ThreadException(String x_message) : base(x_message)
        {
        }
    }
}
