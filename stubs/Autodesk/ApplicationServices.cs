// Stand-in for the CAD host's API (not the host's code): the application, its documents and
// system variables. Output goes to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        static Dictionary<string, object> variables;

        static Application() { Reset(); }

        public static DocumentCollection DocumentManager { get; private set; }

        // A new run: no documents, no subscribers, system variables as the host starts them.
        internal static void Reset()
        {
            DocumentManager = new DocumentCollection();
            variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "ACADVER", "24.2s (LMS Tech)" }, { "ANGDIR", (short)0 }, { "ANGBASE", 0.0 },
            };
        }

        /// <summary>
        /// Knows only the three variables Reset sets; any other name throws KeyNotFoundException,
        /// unlike the host.
        /// </summary>
        public static object GetSystemVariable(string name) => variables[name];
        public static void SetSystemVariable(string name, object value) { variables[name] = value; }
        /// <summary>
        /// Writes to standard output instead of showing the host's modal alert box.
        /// </summary>
        public static void ShowAlertDialog(string message) { Console.Out.WriteLine(message); }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) { Core.Application.SetSystemVariable(name, value); }
        public static bool DisplayTextScreen { get; set; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }
        public event DocumentCollectionEventHandler DocumentCreated;

        // Opens a drawing file as the active document.
        internal Document Open(string fileName)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.ReadWrite, false, "");
            MdiActiveDocument = new Document(db);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(MdiActiveDocument));
            return MdiActiveDocument;
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor(database);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        /// <summary>
        /// Locks nothing here, unlike the host, which locks the document until the lock is
        /// disposed.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
    }
}
