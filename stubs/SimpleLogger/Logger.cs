// Stand-in for the SimpleLogger package, which no registry here serves: only what the DFU tool
// calls.
using System;
using System.Collections.Generic;
using SimpleLogger.Logging;

namespace SimpleLogger
{
    public static class Logger
    {
        public static readonly LoggerHandlerManager LoggerHandlerManager = new LoggerHandlerManager();

        public static void Info(string message)
        {
            LoggerHandlerManager.Publish("Info", message);
        }

        public static void Error(string message)
        {
            LoggerHandlerManager.Publish("Error", message);
        }
    }

    public class LoggerHandlerManager
    {
        readonly List<ILoggerHandler> _handlers = new List<ILoggerHandler>();

        public void AddHandler(ILoggerHandler handler)
        {
            _handlers.Add(handler);
        }

        internal void Publish(string level, string message)
        {
            foreach (ILoggerHandler handler in _handlers)
            {
                handler.Publish(level, message);
            }
        }
    }
}

namespace SimpleLogger.Logging
{
    public interface ILoggerHandler
    {
        void Publish(string level, string message);
    }
}

namespace SimpleLogger.Logging.Handlers
{
    public class ConsoleLoggerHandler : ILoggerHandler
    {
        public void Publish(string level, string message)
        {
            Console.WriteLine(DateTime.Now + " [" + level + "] " + message);
        }
    }
}
