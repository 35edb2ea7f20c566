/*
 * Logging contract with four levels, where Error also accepts an exception or a format string with
 * arguments.
 */
using System;

namespace PellaRa.BridaRa.Commons.Log
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(Exception exception);
        void Error(string format, params object[] args);
    }
}
