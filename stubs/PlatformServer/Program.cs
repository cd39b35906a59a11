// Starts the platform stand-in (PlatformServer.cs) on 127.0.0.1 at the port given as the first
// argument, until Enter is pressed or the process is ended.
using System;
using System.Threading;

using Valrinor.Stubs;

int port = args.Length > 0 ? int.Parse(args[0]) : 18790;
var server = new PlatformServer(port);
server.Start();
Console.WriteLine("platform stand-in listening on " + server.BaseUrl);
Thread.Sleep(Timeout.Infinite);
