/*
 * Exception carrying a validation message together with its inner cause.
 */
using System;

public class DataValidationFailedException : Exception
    {
        public DataValidationFailedException(String message, Exception exception)
            : base(message, exception)
        {
        }
    }
