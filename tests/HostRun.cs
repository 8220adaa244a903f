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
        public string File;

        // The drawing is the sample unless given; input is the typed lines.
        public static HostRun Run(string input, JArray drawing = null, params string[] plugins)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string sample in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "sample*.json"))
                System.IO.File.Copy(sample, Path.Combine(dir, Path.GetFileName(sample)));
            HostRun run = new HostRun { File = Path.Combine(dir, "sample.json") };
            if (drawing != null)
                System.IO.File.WriteAllText(run.File, drawing.ToString());
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(input));
                Console.SetOut(output);
                Host.Program.Run(new[] { run.File }.Concat(plugins.Length > 0 ? plugins : Plugins).ToArray());
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            run.Output = output.ToString();
            run.Drawing = JArray.Parse(System.IO.File.ReadAllText(run.File));
            return run;
        }

        public static JArray Sample() => JArray.Parse(System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.json")));

        public JObject[] OfType(string typeName) => Drawing.Cast<JObject>().Where(o => ((string)o["$type"]).EndsWith("." + typeName)).ToArray();
    }
}
