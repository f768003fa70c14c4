// Stand-in for MQTTnet 3.0.16 (namespace MQTTnet.Diagnostics): the global logger that
// LorbeRel.Teams.Infrastructure's MqttNotificationsService subscribes to.
using System;

namespace MQTTnet.Diagnostics
{
    /// <summary>
    /// MQTTnet's MqttNetLogLevel also has Verbose, ahead of Info; this stub has only these three
    /// levels.
    /// </summary>
    public enum MqttNetLogLevel
    {
        Info,
        Warning,
        Error
    }

    public class MqttNetLogMessage
    {
        internal MqttNetLogMessage(MqttNetLogLevel level, string source, string message, Exception exception)
        {
            Level = level;
            Source = source;
            ThreadId = Environment.CurrentManagedThreadId;
            Message = message;
            Exception = exception;
        }

        public MqttNetLogLevel Level { get; }

        public string Source { get; }

        public int ThreadId { get; }

        public string Message { get; }

        public Exception Exception { get; }
    }

    public class MqttNetLogMessagePublishedEventArgs : EventArgs
    {
        internal MqttNetLogMessagePublishedEventArgs(MqttNetLogMessage logMessage)
        {
            LogMessage = logMessage;
        }

        public MqttNetLogMessage LogMessage { get; }
    }

    /// <summary>
    /// Every client of the process publishes its log messages here.
    /// </summary>
    public static class MqttNetGlobalLogger
    {
        public static event EventHandler<MqttNetLogMessagePublishedEventArgs> LogMessagePublished;

        internal static void Publish(MqttNetLogLevel level, string source, string message, Exception exception = null)
        {
            LogMessagePublished?.Invoke(null, new MqttNetLogMessagePublishedEventArgs(new MqttNetLogMessage(level, source, message, exception)));
        }
    }
}
