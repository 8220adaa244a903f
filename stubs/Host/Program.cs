// Stand-in for the CAD host program (not the host's code): opens drawings, loads plug-ins, runs
// their commands from the lines of standard input, and saves each drawing when input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args) => Run(args);

        // Arguments in order: a .json drawing is opened and made active, a .dll plug-in is loaded.
        public static void Run(string[] args)
        {
            CoreApp.Reset();
            var drawings = new List<(Document doc, string file)>();
            var applications = new List<IExtensionApplication>();
            var commands = new Dictionary<string, (MethodInfo method, Type type)>(StringComparer.OrdinalIgnoreCase);
            var instances = new Dictionary<Type, object>();

            foreach (string arg in args)
            {
                if (arg.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    drawings.Add((CoreApp.DocumentManager.Open(arg), arg));
                    continue;
                }
                Assembly plugin = Assembly.LoadFrom(arg);
                foreach (Type type in plugin.GetTypes().Where(t => typeof(IExtensionApplication).IsAssignableFrom(t)))
                {
                    IExtensionApplication application = (IExtensionApplication)Activator.CreateInstance(type);
                    instances[type] = application;
                    applications.Add(application);
                    application.Initialize();
                }
                foreach (MethodInfo method in plugin.GetTypes().SelectMany(t => t.GetMethods()))
                    foreach (CommandMethodAttribute command in method.GetCustomAttributes<CommandMethodAttribute>())
                        commands[command.GlobalName] = (method, method.DeclaringType);
            }

            Console.Out.Write("\nCommand: ");
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                if (!commands.TryGetValue(line.Trim(), out var command))
                    Console.Out.Write("\nUnknown command \"" + line.Trim() + "\".");
                else
                {
                    try
                    {
                        object target = null;
                        // Instance commands here share one object per declaring type for the whole
                        // run, reusing the object made for an IExtensionApplication type, whereas
                        // AutoCAD makes a command class instance per document.
                        if (!command.method.IsStatic && !instances.TryGetValue(command.type, out target))
                            instances[command.type] = target = Activator.CreateInstance(command.type);
                        command.method.Invoke(target, null);
                    }
                    catch (System.Exception e)
                    {
                        Console.Out.Write("\n" + (e is TargetInvocationException ? e.InnerException : e));
                    }
                }
                Console.Out.Write("\nCommand: ");
            }
            Console.Out.WriteLine();

            applications.ForEach(a => a.Terminate());
            // Each opened drawing is written back to its own file when input ends; AutoCAD itself
            // saves nothing without a save command.
            foreach (var drawing in drawings)
                drawing.doc.Database.SaveAs(drawing.file);
        }
    }
}
