/*
 * Shared interface types: a version-mismatch exception, an operation enum, the version event
 * delegate, and a holder for a custom command's id, text and XML.
 */
using System;

namespace WelteRex.Interface
{
    public class VersionMissmatchException : Exception
    {
        public VersionMissmatchException()
        {
        }
        public VersionMissmatchException(string message)
            : base(message)
        {
        }
    }

    public enum Operation
    {
        /// <summary>
        /// Numbering starts at 1, so Upload is 2 and CustomCommand is 5; zero is not a member.
        /// </summary>
        Download = 1,
        Upload,
        Clock,
        Log,
        CustomCommand
    }

    public delegate void VersionEventHandler(object sender, VersionEventArgs e);

    /// <summary>
    /// Contains data to aid with the description of a command.
    /// </summary>
    public class CustomCommandProperties
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Xml { get; set; }
    }
}
