/*
 * Exception type with no data of its own. Only the parameterless constructor exists, so the
 * message is the base default.
 */
using System;

namespace Paratext
{
    /// <summary>
    /// This exception is thrown if one tries to find and use the Paratext-dll(s) while Paratext is not registered.
    /// </summary>
    public class ParatextNotRegisteredException : Exception
    {
        public ParatextNotRegisteredException()
        {
        }
    }
}
