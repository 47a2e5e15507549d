/*
 * Collects id and message pairs from any thread into one shared list and hands them out in drained
 * batches; adding and draining both lock that list.
 */
using System.Collections.Generic;

namespace Alvetro.Common.Utils
{
    public static class ErrorLog
    {
        public class Error
        {
            public string id, message;
        }
        static List<Error> errors = new List<Error>();
        public static List<Error> getErrors()
        {
            // Copy and clear run under one lock, so each logged error is returned by exactly one
            // call.
            List<Error> lst = new List<Error>();
            lock (errors)
            {
                lst.AddRange(errors);
                errors.Clear();
            }
            return lst;
        }
        public static void logError(string id, string message)
        {
            var error = new Error();
            error.id = id;
            error.message = message;
            lock(errors)
            {
                errors.Add(error);
            }
        }
    }
}
