// The device stand-in's host program: runs the app, one command a line on standard input, and prints
// the screen after each. The data folder (first argument) is the phone's storage for this install.
using System;
using System.IO;
using System.Reflection;

StandIn.Device.Run(Assembly.Load("Optimize.Droid"), args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "device-data"), Console.In, Console.Out);
