namespace TELLAVEL.Data.BrinoNex
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Writes each traced public member's entry, with its arguments, and its exit to a file.
    /// Tracing is on while the environment variable BRINONEX_TRACE holds a level above 0 and
    /// BRINONEX_TRACEPATH names the file.
    /// </summary>
    internal sealed class IfxTrace
    {
        static readonly object _lock = new object();
        static IfxTrace _tracer;
        readonly string _path;

        IfxTrace(string path)
        {
            _path = path;
        }

        internal static IfxTrace GetIfxTrace()
        {
            int level;
            string path = Environment.GetEnvironmentVariable("BRINONEX_TRACEPATH");
            if (!int.TryParse(Environment.GetEnvironmentVariable("BRINONEX_TRACE"), out level) || level <= 0 || String.IsNullOrEmpty(path))
            {
                return null;
            }
            IfxTrace tracer = _tracer;
            if (null == tracer || tracer._path != path)
            {
                _tracer = tracer = new IfxTrace(path);
            }
            return tracer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApiEntry(params object[] args)
        {
            Write("Entry", String.Join(", ", args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApiExit()
        {
            Write("Exit", null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Write(string what, string args)
        {
            // Frame 0 is this method, 1 ApiEntry or ApiExit, 2 the traced member.
            MethodBase caller = new StackFrame(2).GetMethod();
            string line = String.Format("{0:O} {1}: {2}.{3}", DateTime.Now, what, caller.DeclaringType.Name, caller.Name);
            if (null != args)
            {
                line += "(" + args + ")";
            }
            lock (_lock)
            {
                File.AppendAllText(_path, line + Environment.NewLine);
            }
        }
    }
}
