/*
 * Wraps an exception supplied at construction; the public setter lets it be replaced later.
 */
using System;

namespace LanteLor.State
{
    public class ErrorState
    {
        public ErrorState(Exception ex)
        {
            Exception = ex;
        }

        private Exception _exception;
        public Exception Exception { get => _exception; set => _exception = value; }
    }
}
