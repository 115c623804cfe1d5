/*
 * Internal exception type derived from ApplicationException, carrying only a message and an
 * optional cause.
 */
using System;

namespace DalleRex.DBaseImport
{
    class DBaseFileException : ApplicationException
    {
        public DBaseFileException(string strMessage)
            : base(strMessage)
        {
        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public DBaseFileException(string strMessage, Exception innerException)
            : base(strMessage, innerException)
        {
        }
    }
}
