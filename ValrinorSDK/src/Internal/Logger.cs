using System;
using System.Runtime.CompilerServices;
using GalraLin.Common;

namespace Valrinor.Internal
{
    /// <summary>
    /// A using scope that logs the enter and leave of its caller.
    /// </summary>
    public sealed class Logger : IDisposable
    {
        private readonly string method;

        public Logger([CallerMemberName] string method = "")
        {
            this.method = method;
            NZDebug.Enter(method);
        }

        public void Dispose()
        {
            NZDebug.Leave(method);
        }
    }
}
