// Stand-in for the maker's NY.Common framework (NY.Common.Logging): a plain line logger to a file or the console.
using System;
using System.IO;

namespace NY.Common.Logging
{
    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Error(Exception ex);
        void Error(string message, Exception ex);
    }

    public interface ILogFactory
    {
        ILog Create<T>();
    }

    /// <summary>Creates loggers that append lines to one log file (or write to the console when the path is null).</summary>
    public class LogFactory : ILogFactory
    {
        private readonly string _path;
        // one lock for every factory of the process: two factories may write the same file
        private static readonly object _sync = new object();

        public LogFactory(string path = null)
        {
            _path = path;
            if (!string.IsNullOrEmpty(path))
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            }
        }

        public ILog Create<T>() => new Log(this, typeof(T).FullName);

        internal void Write(string level, string logger, string message, Exception ex)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{System.Threading.Thread.CurrentThread.ManagedThreadId}] {level} {logger} - {message}";
            if (ex != null) line += Environment.NewLine + ex;
            lock (_sync)
            {
                if (string.IsNullOrEmpty(_path)) Console.WriteLine(line);
                else File.AppendAllText(_path, line + Environment.NewLine);
            }
        }

        private class Log : ILog
        {
            private readonly LogFactory _factory;
            private readonly string _name;
            public Log(LogFactory factory, string name) { _factory = factory; _name = name; }
            public void Info(string message) => _factory.Write("INFO", _name, message, null);
            public void Error(string message) => _factory.Write("ERROR", _name, message, null);
            public void Error(Exception ex) => _factory.Write("ERROR", _name, ex?.Message, ex);
            public void Error(string message, Exception ex) => _factory.Write("ERROR", _name, message, ex);
        }
    }
}
