/*
 * Declares a debug command console contract: commands register by name with a description and a
 * callback receiving the host, command name and arguments, and echoed text goes to registered
 * listeners tagged with a message kind.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    public delegate void DebugCommandExecute(
    IDebugCommandHost host,
    string command,
    IList<string> arguments);

    /// <summary>
    /// Supply service to register Debug Command
    /// </summary>
    public interface IDebugCommandHost : IDebugEchoListner
    {
        void RegisterCommand(
            string command,
            string description,
            DebugCommandExecute callback);
        void UnregisterCommand(string command);
        void ExecuteCommand(string command);

        void Echo(string text);
        void EchoWarning(string text);
        void EchoError(string text);
        void RegisterEchoListner(IDebugEchoListner listner);
        void UnregisterEchoListner(IDebugEchoListner listner);
    }


    public enum DebugCommandMessage
    {
        Standard = 1 << 0,
        Error = 1 << 1,
        /// <summary>
        /// Warning is 3, the same bits as Standard | Error, so a flag test for either also matches
        /// warnings.
        /// </summary>
        Warning = 3
    }
    public interface IDebugEchoListner
    {
        void Echo(DebugCommandMessage messageType, string text);
    }
}
