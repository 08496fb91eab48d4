// Stand-in for AutoCAD itself: a short host program that loads a plug-in as AutoCAD's NETLOAD does and runs its
// commands typed at a "Command:" prompt (see README, "The AutoCAD stand-in").
//   AcadStandIn PLUGIN.dll [DRAWING.dwg]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using CoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadStandIn
{
    public static class Host
    {
        private static Dictionary<string, MethodInfo> _commands = new(StringComparer.OrdinalIgnoreCase);

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: AcadStandIn PLUGIN.dll [DRAWING.dwg]");
                return 2;
            }

            var drawing = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
            var applications = Start(Assembly.LoadFrom(Path.GetFullPath(args[0])), drawing);
            Run(Console.In);
            foreach (var application in applications)
                application.Terminate();
            if (drawing != null)
                CoreApplication.DocumentManager.MdiActiveDocument.Database.SaveAs(drawing, DwgVersion.Current);
            return 0;
        }

        /// <summary>Opens the drawing (or a new one) as the active document, initializes the plug-in, raises Idle once.</summary>
        public static List<IExtensionApplication> Start(Assembly plugin, string drawingPath)
        {
            var exists = drawingPath != null && File.Exists(drawingPath);
            var database = new Database(!exists, false);
            if (exists)
                database.ReadDwgFile(drawingPath, FileShare.Read, true, "");
            CoreApplication.DocumentManager.MdiActiveDocument = new Document(database);
            HostApplicationServices.WorkingDatabase = database;

            _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var method in plugin.GetTypes().SelectMany(t => t.GetMethods()))
            {
                foreach (var command in method.GetCustomAttributes<CommandMethodAttribute>())
                    _commands[command.GlobalName] = method;
            }

            var applications = plugin.GetTypes()
                .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t))
                .ToList();
            foreach (var application in applications)
                application.Initialize();
            CoreApplication.RaiseIdle();
            return applications;
        }

        /// <summary>
        /// Reads commands until the end of input (a space or a new line ends each one); before each prompt it runs
        /// what the plug-in queued with SendStringToExecute.
        /// </summary>
        public static void Run(TextReader input)
        {
            var queued = CoreApplication.DocumentManager.MdiActiveDocument.QueuedInput;
            while (true)
            {
                while (queued.Count > 0)
                {
                    foreach (var name in queued.Dequeue().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        RunCommand(name);
                }

                Console.Write("\nCommand: ");
                var line = input.ReadLine();
                if (line == null)
                    break;
                foreach (var name in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    RunCommand(name);
            }
            Console.WriteLine();
        }

        /// <summary>Runs the plug-in command of that name.</summary>
        public static void RunCommand(string name)
        {
            if (!_commands.TryGetValue(name, out var method))
            {
                Console.WriteLine("Unknown command \"" + name.ToUpperInvariant() + "\".");
                return;
            }

            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("\n" + name.ToUpperInvariant() + " failed: " + ex.InnerException);
            }
        }
    }
}
