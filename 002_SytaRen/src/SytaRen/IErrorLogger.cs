using System;
using UnityEngine;

namespace SytaRen
{
    /// <summary>
    /// Reports exceptions and errors to the server's error log and to the error reporter.
    /// </summary>
    public interface IErrorLogger
    {
        void LogException(Exception e);

        void LogError(string name, string description, LogType logType = LogType.Exception, bool bypassSpamFilter = false, bool nonCritical = false);
    }
}
