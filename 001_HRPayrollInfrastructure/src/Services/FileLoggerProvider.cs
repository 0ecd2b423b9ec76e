/*
 * Writes log entries from every category to one text file. The provider creates the target
 * directory once, then gives each category logger the same path and the same lock object, so
 * entries from all loggers in this process are appended one at a time. Each entry opens and closes
 * the file, so no handle stays open and Dispose has nothing to release.
 */
using Microsoft.Extensions.Logging;

namespace HRPayroll.Infrastructure.Services;

public class FileLoggerProvider : ILoggerProvider
{
    private readonly string _filePath;
    private readonly object _lock = new();

    public FileLoggerProvider(string filePath)
    {
        _filePath = filePath;

        var dir = Path.GetDirectoryName(filePath);
        if (dir != null && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);
    }

    public ILogger CreateLogger(string categoryName)
        => new FileLogger(_filePath, categoryName, _lock);

    public void Dispose() { }

    private class FileLogger : ILogger
    {
        private readonly string _filePath;
        private readonly string _category;
        private readonly object _lock;

        public FileLogger(string filePath, string category, object @lock)
        {
            _filePath = filePath;
            _category = category;
            _lock = @lock;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Trace entries are dropped; Debug and every higher level are written.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Debug;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            // The timestamp is local time, and an exception's full text follows on new lines.
            var message = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{logLevel}] {_category}: {formatter(state, exception)}";
            if (exception != null)
                message += Environment.NewLine + exception;

            lock (_lock)
            {
                File.AppendAllText(_filePath, message + Environment.NewLine);
            }
        }
    }
}
