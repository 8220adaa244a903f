/*
 * Gathers small helpers used across the add-in, all working on the active document taken from
 * Application.DocumentManager. They cover drawing custom properties, document and editor access,
 * release detection, pipe network lookups, command line output and prompts, and handle
 * conversions. Failures to prompt, parse or resolve an ID are raised as exceptions, not returned
 * as null IDs. GetLongFromObjectID produces a number that GetObjectIDFromLong or
 * GetObjectIDFromString turns back into an ID in the same drawing.
 */
using System;
using System.Collections;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public static class Helpers
  {
    #region Generic Helpers

    public static string GetACADCustomPropertyByName(string name)
    {
      Document doc = GetDoc();
      Database db = doc.Database;
      DatabaseSummaryInfo summaryInformation = db.SummaryInfo;
      IDictionaryEnumerator customEnumerator = summaryInformation.CustomProperties;
      // Keys are compared case-sensitively. A missing property returns an empty string, which a
      // caller cannot tell apart from a property that holds an empty value.
      while (customEnumerator.MoveNext())
      {
        if (customEnumerator.Key.ToString() == name)
        {
          return customEnumerator.Value.ToString();
        }
      }

      return "";
    }

    public static void SetACADCustomPropertyByName(string name, object value)
    {
      Document doc = GetDoc();
      Database db = doc.Database;
      // The document lock is taken because assigning SummaryInfo writes to the database.
      using (doc.LockDocument())
      {
        // The builder keeps the drawing's summary fields; its custom properties are replaced as a
        // whole: the new pair first, then every existing custom property except one with the same
        // name, so that name ends up once, holding the new value.
        DatabaseSummaryInfoBuilder dbSummInfoBuilder = new DatabaseSummaryInfoBuilder(db.SummaryInfo);
        dbSummInfoBuilder.CustomPropertyTable.Clear();
        dbSummInfoBuilder.CustomPropertyTable.Add(name, value);
        IDictionaryEnumerator customEnumerator = db.SummaryInfo.CustomProperties;
        while (customEnumerator.MoveNext())
        {
          if (customEnumerator.Key.ToString() != name)
          {
            dbSummInfoBuilder.CustomPropertyTable.Add(customEnumerator.Key, customEnumerator.Value);
          }
        }
        db.SummaryInfo = dbSummInfoBuilder.ToDatabaseSummaryInfo();
      }
    }

    public static string GetNullStringIfObjectIsNullOrEmpty(object obj)
    {
      // Gives readable text for messages: the words null or empty string for those two cases,
      // otherwise the object's ToString.
      if (obj == null)
      {
        return "null";
      }

      if (obj is string str && str == string.Empty)
      {
        return "empty string";
      }
      return obj.ToString();
    }

    /// <summary>
    /// returns the editor
    /// </summary>
    /// <returns></returns>
    public static Editor GetEditor()
    {
      return Application.DocumentManager.MdiActiveDocument.Editor;
    }
    /// <summary>
    /// returns the document
    /// </summary>
    /// <returns></returns>
    public static Document GetDoc()
    {
      return Application.DocumentManager.MdiActiveDocument;
    }
    /// <summary>
    /// returns the Civil document, otherwise null
    /// </summary>
    /// <returns></returns>
    public static CivilDocument GetCivilDocument()
    {
      return CivilApplication.ActiveDocument;
    }
    /// <summary>
    /// Get the AutoCAD version as an integer.
    /// </summary>
    /// <returns></returns>
    public static int GetAcadVersion()
    {
      const string acadverKey = "ACADVER";
      string acadver = (string)Application.GetSystemVariable(acadverKey);
      int acadverInt = 0;

      // Only the first four characters of ACADVER are compared; for example, a value starting 24.1
      // gives 2022. Any unlisted prefix, older or newer, falls to 2018, and a value shorter than
      // four characters makes Substring throw.
      switch (acadver.Substring(0, 4))
      {
        case "24.2":
          acadverInt = 2023;
          break;

        case "24.1":
          acadverInt = 2022;
          break;

        case "24.0":
          acadverInt = 2021;
          break;

        case "23.1":
          acadverInt = 2020;
          break;

        case "23.0":
          acadverInt = 2019;
          break;

        default:
          acadverInt = 2018;
          break;
      }

      return acadverInt;
    }

    /// <summary>
    /// This will get the network by name.
    /// </summary>
    /// <param name="networkName"></param>
    public static Network GetNetworkByName(Document doc, CivilDocument civDoc, string networkName)
    {
      using (Transaction trans = doc.TransactionManager.StartTransaction())
      {
        // Matches the exact, case-sensitive name, returns the first network that matches, and
        // returns null when none does.
        foreach (ObjectId o in civDoc.GetPipeNetworkIds())
        {
          Network x = trans.GetObject(o, OpenMode.ForRead) as Network;
          if (x.Name == networkName)
          {
            trans.Commit();
            return x;
          }
        }

        trans.Commit();
        return null;
      }
    }

    /// <summary>
    /// This will get all of the targetable object IDs.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="civDoc"></param>
    public static ObjectIdCollection GetAllObjectIDsTargetableByPropertySets(Document doc, CivilDocument civDoc)
    {
      ObjectIdCollection x = new ObjectIdCollection();
      using (Transaction trans = doc.TransactionManager.StartTransaction())
      {
        // For each network, its pipe IDs come before its structure IDs. With no networks, the
        // returned collection is empty.
        foreach (ObjectId o in civDoc.GetPipeNetworkIds())
        {
          Network p = trans.GetObject(o, OpenMode.ForRead) as Network;
          // pipes
          foreach (ObjectId o1 in p.GetPipeIds())
          {
            x.Add(o1);
          }

          // structures
          foreach (ObjectId o2 in p.GetStructureIds())
          {
            x.Add(o2);
          }
        }

        trans.Commit();
      }
      return x;
    }
    #endregion Generic Helpers

    #region Command Line Helpers

    /// <summary>
    /// prints the message to the command line for the current editor
    /// </summary>
    /// <param name="message"></param>
    public static void Print(string message)
    {
      // No newline is added, so consecutive calls run together on one line; PrintLine appends one.
      GetEditor().WriteMessage(message);
    }

    /// <summary>
    /// prints the message as a line to the command line for the current editor
    /// </summary>
    /// <param name="message"></param>
    public static void PrintLine(string message)
    {
      GetEditor().WriteMessage(message + "\n");
    }

    /// <summary>
    /// Prompt the user to select an AutoCAD entity.
    /// </summary>
    /// <returns></returns>
    public static ObjectId PromptUserForObject()
    {
      Editor editor = Helpers.GetDoc().Editor;
      PromptEntityOptions opts = new PromptEntityOptions("\nSelect an entity: ");
      opts.AllowNone = false;

      var objRes = editor.GetEntity(opts);

      // Any status but OK, including a cancel, throws instead of returning a null ID.
      if (objRes.Status == PromptStatus.OK)
      {
        return objRes.ObjectId;
      }
      else
      {
        throw new System.Exception("PromptUserForObject failed");
      }
    }

    #endregion Command Line Helpers

    #region ObjectID Helpers

    /// <summary>
    /// Get the object id as a long.  This is NOT the same as the IntPtr.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static long GetLongFromObjectID(ObjectId id)
    {
      // The handle value is stored with the drawing, unlike the ObjectId, which holds only for the
      // session. This is why the number can be saved and resolved later.
      return id.Handle.Value;
    }

    /// <summary>
    /// Get a AutoCAD Object ID from the integer that was retrieved by GetLongFromObjectID.
    /// </summary>
    /// <returns></returns>
    public static ObjectId GetObjectIDFromLong(Database db, long idLong)
    {
      Handle handle = new Handle(idLong);
      ObjectId id;
      // TryGetObjectId fails for a handle not present in this database, and the method then
      // throws.
      bool foundId = db.TryGetObjectId(handle, out id);
      if (foundId)
      {
        return id;
      }
      throw new System.Exception($"Failed to get an object id for {idLong} in GetObjectIDFromLong()");
    }

    /// <summary>
    /// Get the object id from a string because Civil 3D properties hate having long type's coerced
    /// into IDs.  Returns the ID or throws an exception from GetObjectIDFromLong
    /// </summary>
    /// <param name="db"></param>
    /// <param name="id"></param>
    public static ObjectId GetObjectIDFromString(Database db, string idLongAsString)
    {
      // Text that long.TryParse rejects throws here, and a parsed number that is not a handle in
      // the drawing throws in GetObjectIDFromLong.
      if (!long.TryParse(idLongAsString, out long idLong))
      {
        throw new System.Exception($"Failed to parse {idLongAsString} as a long in GetObjectIDFromString()");
      }
      return GetObjectIDFromLong(db, idLong);
    }
    #endregion ObjectID Helpers
  }
}
