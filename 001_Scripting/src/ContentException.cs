/*
 * Exception thrown when a game package lacks an asset that the code needs.
 */
using System;

sealed class ContentException : Exception
{
    public ContentException(string message) : base(message)
    {
    }
}
