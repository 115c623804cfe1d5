/*
 * Public exception type derived from ApplicationException that adds no members beyond a message
 * and an optional inner exception.
 */
using System;
using System.Windows.Forms;

public class ImportDBException : ApplicationException
{
    public ImportDBException(string astrMessage)
        : base(astrMessage)
    {
    }
    public ImportDBException(string astrMessage, Exception ainnerException)
        : base(astrMessage, ainnerException)
    {
    }
}
