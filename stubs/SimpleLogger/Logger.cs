// Stand-in for the SimpleLogger package, which no registry here serves: only what the DFU tool
// calls.
using System;
using System.Collections.Generic;
using SimpleLogger.Logging.Handlers;

namespace SimpleLogger
{
    public static class Logger
    {
        public static readonly LoggerHandlerManager LoggerHandlerManager = new LoggerHandlerManager();

        public static void Info(string message) => LoggerHandlerManager.Publish("Info", message);
        public static void Error(string message) => LoggerHandlerManager.Publish("Error", message);
    }

    public class LoggerHandlerManager
    {
        readonly List<ConsoleLoggerHandler> _handlers = new List<ConsoleLoggerHandler>();

        public void AddHandler(ConsoleLoggerHandler handler) => _handlers.Add(handler);

        internal void Publish(string level, string message) => _handlers.ForEach(handler => handler.Publish(level, message));
    }
}

namespace SimpleLogger.Logging.Handlers
{
    public class ConsoleLoggerHandler
    {
        public void Publish(string level, string message) => Console.WriteLine(DateTime.Now + " [" + level + "] " + message);
    }
}
