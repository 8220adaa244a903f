/*
 * Tags AutoCAD entities with extended data under a registered application name, and reads or
 * removes those tags. Two commands work on the user's selection: one writes a fixed string under
 * the class's application name, and the other shows each entity's xdata for that name in an alert.
 * The static pair AddXDataToObject and EraseObjectsWithXData build the same string prefix, so a
 * suffix written by the first can be found again by the second with the same suffix and
 * application name. Each write first registers the application name in the RegApp table, because
 * xdata can only be stored under a registered name.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using G = Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Consulting.C3D.SectionLabel
{
    public class XData
    {
        /// <summary>
        /// Registered application name that the two commands read and write; the static methods
        /// take their own name as a parameter instead.
        /// </summary>
        public static string appName = "ADSK_CONSULTING_SECTIONLABEL";

        /// <summary>
        /// Writes the same fixed string as xdata on every selected entity in one transaction,
        /// registering appName first if the drawing lacks it.
        /// </summary>
        [CommandMethod("AttachXDataToSelectionSetObjects")]
        public void AttachXDataToSelectionSetObjects()
        {
            Document adoc = Application.DocumentManager.MdiActiveDocument;
            Database db = adoc.Database;
            string xDataValue = "This is some xdata";

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The selection prompt runs with the transaction already open; cancelling skips
                // all writes but still reaches Commit, which then has nothing to save.
                PromptSelectionResult selRes = adoc.Editor.GetSelection();
                if (selRes.Status == PromptStatus.OK)
                {
                    RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                    // The name is added to the RegApp table only when missing, so it is registered
                    // once per drawing on first use.
                    if (!rat.Has(appName))
                    {
                        using (RegAppTableRecord ratr = new RegAppTableRecord())
                        {
                            ratr.Name = appName;
                            // The table was opened for read, so it must be upgraded before Add,
                            // and the new record must be given to the transaction so it is saved
                            // on Commit.
                            rat.UpgradeOpen();
                            rat.Add(ratr);
                            tr.AddNewlyCreatedDBObject(ratr, true);
                        }
                    }

                    // One buffer is built and assigned to every entity; its first entry names the
                    // application (DXF group 1001) and the second holds the string (group 1000).
                    using (ResultBuffer rb = new ResultBuffer())
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName));
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, xDataValue));

                        foreach (SelectedObject selObj in selRes.Value)
                        {
                            Entity ent = tr.GetObject(selObj.ObjectId, OpenMode.ForWrite) as Entity;
                            // Assigning XData replaces this application's existing xdata on the
                            // entity, so running the command twice leaves one string, not two.
                            ent.XData = rb;
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// For each selected entity, shows one alert that lists every xdata entry stored under
        /// appName, or NONE when there is none.
        /// </summary>
        [CommandMethod("ViewXData")]
        public void ViewXData()
        {

            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            Document adoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            string xData = "";

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult selRes =adoc.Editor.GetSelection();
                if (selRes.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject selObj in selRes.Value)
                    {
                        Entity ent = tr.GetObject(selObj.ObjectId, OpenMode.ForRead) as Entity;
                        // Null means the entity has no xdata under this name, which selects the
                        // NONE branch.
                        ResultBuffer rb = ent.GetXDataForApplication(appName);
                        if(rb != null)
                        {
                            foreach (TypedValue typedValue in rb)
                            {
                                
                                // Each entry adds a line of group code and value, e.g. after the
                                // command above: 1001:ADSK_CONSULTING_SECTIONLABEL, then 1000:This
                                // is some xdata.
                                xData += "\n" + typedValue.TypeCode.ToString() + ":" + typedValue.Value?.ToString();
                            }
                        }
                        else
                        {
                            xData = "NONE";
                        }
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(appName+" xdata on " + ent.GetType().ToString() + ":\n" + xData);
                        // Cleared so the next entity's alert does not repeat this one's entries.
                        xData = "";
                    }
                   
                }
                // Nothing was modified, so the transaction is aborted instead of committed.
                tr.Abort();
            }
        }

        /// <summary>
        /// Writes the prefixed value under the given name; the appName parameter hides the static
        /// field. ent is not opened through tr, so it must already be open from the caller, and
        /// UpgradeOpen switches it to write before the assignment.
        /// </summary>
        public static void AddXDataToObject(Entity ent, string appName, string xDataValue)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            Document adoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Example: xDataValue "12" gives ADSK_SectionLabelXData_12, the same string that
            // EraseObjectsWithXData builds from "12".
            string newXDataValue = "ADSK_SectionLabelXData_" + xDataValue;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appName))
                {
                    using (RegAppTableRecord ratr = new RegAppTableRecord())
                    {
                        ratr.Name = appName;
                        rat.UpgradeOpen();
                        rat.Add(ratr);
                        tr.AddNewlyCreatedDBObject(ratr, true);
                    }
                }

                using (ResultBuffer rb = new ResultBuffer())
                {
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, newXDataValue));

                    ent.UpgradeOpen();
                    ent.XData = rb;
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Erases each model space entity that has a string entry, under appName, equal to the
        /// prefixed value; paper space layouts and block definitions are not searched.
        /// </summary>
        public static void EraseObjectsWithXData(string appName, string xDataValue)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // Started outside the using statement but still disposed by it, which lets the catch
            // block abort it.
            Transaction tr = db.TransactionManager.StartTransaction();

            string newValue = "ADSK_SectionLabelXData_" + xDataValue;

                using (tr)
                {
                    Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                    try
                    {
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                        foreach (ObjectId objID in btr)
                        {
                            //erase object with same xdata value
                            Entity ent = (Entity)tr.GetObject(objID, OpenMode.ForRead);
                            ResultBuffer rb = ent.GetXDataForApplication(appName);

                            if (rb != null)
                            {
                                foreach (TypedValue typedValue in rb)
                                {
                                    // Only string entries (group 1000) are compared, and the match
                                    // must be exact and case-sensitive.
                                    if (typedValue.TypeCode == (int)DxfCode.ExtendedDataAsciiString && typedValue.Value.ToString() == newValue)
                                    {
                                        // Entities are opened for read and upgraded only on a
                                        // match, so entities that do not match are never opened
                                        // for write.
                                        ent.UpgradeOpen();
                                        ent.Erase(true);
                                    }

                                }
                            }

                        }

                        tr.Commit();
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // Only AutoCAD runtime exceptions are reported and aborted here; any other
                        // exception leaves the method, and the using statement disposes the
                        // uncommitted transaction.
                        ed.WriteMessage("\nError: " + ex.Message);
                        tr.Abort();
                    }
                }
  
        }
    }
}
