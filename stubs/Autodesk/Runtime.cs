// Stand-in for the CAD host's API (not the host's code): the runtime types the plug-ins use.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    /// <summary>
    /// The host's exception carries an ErrorStatus code, while this stub's carries only a message.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
            TypeFace = typeFace; Bold = bold; Italic = italic; CharacterSet = characterSet; PitchAndFamily = pitchAndFamily;
        }
        public string TypeFace { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public int CharacterSet { get; set; }
        public int PitchAndFamily { get; set; }
    }
}
