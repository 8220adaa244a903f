/*
 * Test helper around Host.Program.Run: each run copies the sample drawings into a fresh temporary
 * folder, feeds the typed lines as standard input, captures what is printed and parses the drawing
 * the host saves back as JSON. Console redirection, the host's static application state and the
 * shared settings file are process-wide, which is why the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Runs the Host in-process on a copy of a drawing, with all five parts loaded.
    public class HostRun
    {
        /// <summary>
        /// Each entry is the file of the assembly holding the named type; the Host loads them in
        /// this order.
        /// </summary>
        public static readonly string[] Plugins =
        {
            typeof(Autodesk.Consulting.C3D.SectionLabel.Commands).Assembly.Location,
            typeof(ClassLibrarySOLTENIX.Utilities).Assembly.Location,
            typeof(Autodesk.Consulting.C3D.ProfileViewDataBandCopy.Commands).Assembly.Location,
            typeof(Autodesk.Consulting.C3D.Genio2D.Commands).Assembly.Location,
            typeof(Autodesk.Consulting.Civil3D.ProfileViewDatum.Commands).Assembly.Location,
        };

        public string Output;
        public JArray Drawing;

        // The drawing is the sample unless given; input is the typed lines; the arguments after the
        // drawing are the plug-ins unless given.
        public static HostRun Run(string input, JArray drawing = null, params string[] args)
        {
            // A new folder per run keeps runs from sharing files; every sample*.json is copied so
            // the other samples sit beside sample.json.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string sample in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "sample*.json"))
                File.Copy(sample, Path.Combine(dir, Path.GetFileName(sample)));
            string file = Path.Combine(dir, "sample.json");
            // A given drawing overwrites only the copied sample.json.
            if (drawing != null)
                File.WriteAllText(file, drawing.ToString());
            HostRun run = new HostRun();
            // The drawing comes first in the arguments, so it is open and active before any
            // plug-in's Initialize runs.
            run.Output = Capture(() => Host.Program.Run(new[] { file }.Concat(args.Length > 0 ? args : Plugins).ToArray()), input);
            run.Drawing = JArray.Parse(File.ReadAllText(file));
            return run;
        }

        // What the action prints, with standard input from the given text.
        public static string Capture(Action action, string input = "")
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                action();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        public static JArray Sample() => JArray.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.json")));

        public static JObject Find(JArray drawing, string handle) => drawing.Cast<JObject>().Single(o => (string)o["Handle"] == handle);

        public JObject Find(string handle) => Find(Drawing, handle);

        /// <summary>
        /// Matches the last part of $type after a dot, so "Polyline" finds a ...Polyline but not a
        /// ...Polyline3d.
        /// </summary>
        public JObject[] OfType(string typeName) => Drawing.Cast<JObject>().Where(o => ((string)o["$type"]).EndsWith("." + typeName)).ToArray();
    }
}
