/*
 * Finds Civil 3D corridors in drawings attached as external references. The constructor and
 * IsCorridorInXrefOLD walk host model space for xref block references, read each referenced file
 * into a side database and scan its model space for objects whose DXF class is AECC_CORRIDOR; the
 * constructor only prints their names. IsCorridorInXref reaches the xref databases through the
 * host's xref graph instead of reading files. Both Is methods report whether an xref corridor has
 * the same display name, ignoring case, as the corridor a given section was cut from, and stop at
 * the first match.
 */
using System.IO;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Consulting.C3D.SectionLabel;
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Consulting.C3D.SectionLabel
{
    public class XrefCorridor
    {
        private Dictionary<string, Database> corridorXrefDb { get; set; }
        private Database CorridorDb { get; set; }
        private string CorridorName { get; set; }
        /// <summary>
        /// Prints the name of each corridor found in xrefs attached in db's model space to the
        /// active document's command line; nothing is stored.
        /// </summary>
        public XrefCorridor(Database db)
        {
            Autodesk.AutoCAD.ApplicationServices.Document adoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = adoc.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Only model space is scanned, so xrefs inserted in layouts or nested inside other
                // blocks are not visited.
                foreach (ObjectId objId in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    // Check for a valid block reference.
                    BlockReference blkRef = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;
                    if (blkRef == null)
                    {
                        continue;
                    }
                    BlockTableRecord blkTableRec = tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    // See if the block refers to an xref.
                    if (blkTableRec.IsFromExternalReference)
                    {
                        // Try resolving the xref for the block reference.
                        using Database blkRefXrefDb = new Database(false, true);
                        // The stored path can be absolute or relative to the host drawing.
                        string refPath = blkTableRec.PathName;
                        // See if the relative path given contains .\ indicating that its in dwg directory
                        if (refPath.Contains(@".\"))
                        {
                            // A relative path is resolved against the active drawing's folder,
                            // which need not be db's, by making that folder the process current
                            // directory, and it stays so after the method returns. Example: with
                            // the drawing in folder D, .\xr\a.dwg becomes D\xr\a.dwg, and
                            // ..\a.dwg, which also contains .\, becomes a.dwg in D's parent.
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename));
                            refPath = Path.GetFullPath(refPath);
                        }

                        // The side database was created with no default drawing and no document,
                        // and the using declaration disposes it at the end of this if block, after
                        // its corridors are listed.
                        blkRefXrefDb.ReadDwgFile(refPath, FileShare.Read, false, string.Empty);
                        using (Transaction tr2 = blkRefXrefDb.TransactionManager.StartTransaction())
                        {
                            BlockTable xrefBT = tr2.GetObject(blkRefXrefDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                            foreach (ObjectId xRefObjId in tr2.GetObject(xrefBT[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                            {

                                Autodesk.AutoCAD.DatabaseServices.Entity xRefEnt = tr2.GetObject(xRefObjId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                //Check for corridor
                                if (xRefObjId.ObjectClass.DxfName == "AECC_CORRIDOR")
                                {
                                    // The DXF class check comes first, so the as-cast is expected
                                    // to give a Corridor; its name is written without a leading
                                    // line break.
                                    Corridor corXRef = xRefEnt as Corridor;
                                    ed.WriteMessage("Found Corridor: " + corXRef.Name);
                                }
                            }
                            tr2.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a loaded xref holds a corridor whose display name matches, ignoring
        /// case, that of the corridor sect belongs to; otherwise false, including when sect is not
        /// a corridor section.
        /// </summary>
        public static bool IsCorridorInXref(Database db, Autodesk.Civil.DatabaseServices.Section sect)
        {
            bool bol_corridor_in_x_refs = false;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The true argument asks for ghost nodes too; those without a database are dropped
                // by the null check below.
                XrefGraph xg = db.GetHostDwgXrefGraph(true);
                int numXrfs = xg.NumNodes;

                // Loop through every xref in the file
                for (int i = 0; i < numXrfs; i++)
                {
                    // Obtain the xref database for the current xref
                    Database xrfDb = xg.GetXrefNode(i).Database;
                    // Nodes with no loaded database are skipped.
                    if (xrfDb == null)
                    {
                        continue;
                    }
                    //loop through model space of xref database
                    using (BlockTable bt = (BlockTable)tr.GetObject(xrfDb.BlockTableId, OpenMode.ForRead, false))
                    {
                        // No file is read here: the host transaction opens the block table and
                        // model space of the node's own database directly.
                        using (BlockTableRecord ms = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace],
                            OpenMode.ForRead, false))
                        {
                            foreach (ObjectId objId in ms)
                            {
                                Autodesk.AutoCAD.DatabaseServices.Entity ent = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(objId, OpenMode.ForRead);
                                if (objId.ObjectClass.DxfName == "AECC_CORRIDOR")
                                {
                                    // The cast below throws when sect was not cut from a corridor,
                                    // and the catch turns that into false for this object.
                                    try
                                    {
                                        CorridorSection corridorSection = (CorridorSection)sect;
                                        ObjectId corridorId = corridorSection.GetCorridor();
                                        Corridor hostCorridor = (Corridor)tr.GetObject(corridorId, OpenMode.ForRead);
                                        Corridor corCad = (Corridor)tr.GetObject(objId, OpenMode.ForRead);
                                        // ToUpper on both names makes the comparison
                                        // case-insensitive, so "Corridor - 1" matches "CORRIDOR -
                                        // 1".
                                        if (hostCorridor.DisplayName.ToUpper() == corCad.DisplayName.ToUpper())
                                        {
                                            bol_corridor_in_x_refs = true;
                                            // Leaves only the model space loop; the check after it
                                            // then leaves the xref loop.
                                            break;
                                        }
                                        else
                                        {
                                            // Reached only while no match has been found, because
                                            // a match breaks out at once, so an earlier true is
                                            // never undone.
                                            bol_corridor_in_x_refs = false;
                                        }

                                    }
                                    catch (System.Exception)
                                    {
                                        bol_corridor_in_x_refs = false;
                                    }

                                }
                            }
                        }

                    }

                    if (bol_corridor_in_x_refs)
                    {
                        break;
                    }

                }
            }

            return bol_corridor_in_x_refs;
        }

        /// <summary>
        /// Gives the same answer as IsCorridorInXref, but reads each xref block reference's file
        /// from disk into a side database instead of using the xref graph; like the constructor, it
        /// only sees xrefs inserted directly in model space.
        /// </summary>
        public static bool IsCorridorInXrefOLD(Database db, Autodesk.Civil.DatabaseServices.Section sect)
        {
            bool bol_corridor_in_x_refs = false;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                {
                    // Check for a valid block reference.
                    BlockReference blkRef = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;
                    if (blkRef == null)
                    {
                        continue;
                    }
                    BlockTableRecord blkTableRec = tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    // See if the block refers to an xref.
                    if (blkTableRec.IsFromExternalReference)
                    {
                        // Try resolving the xref for the block reference.
                        using Database blkRefXrefDb = new Database(false, true);
                        // The path is resolved as in the constructor, including the change to the
                        // process current directory.
                        string refPath = blkTableRec.PathName;
                        // See if the relative path given contains .\ indicating that its in dwg directory
                        if (refPath.Contains(@".\"))
                        {
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename));
                            refPath = Path.GetFullPath(refPath);
                        }

                        // Each file is read again on every call, and a file inserted twice is read
                        // twice.
                        blkRefXrefDb.ReadDwgFile(refPath, FileShare.Read, false, string.Empty);

                        using (Transaction tr2 = blkRefXrefDb.TransactionManager.StartTransaction())
                        {
                            BlockTable xrefBT = tr2.GetObject(blkRefXrefDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                            foreach (ObjectId xRefObjId in tr2.GetObject(xrefBT[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                            {

                                Autodesk.AutoCAD.DatabaseServices.Entity xRefEnt = tr2.GetObject(xRefObjId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                                //Check for corridor
                                if (xRefObjId.ObjectClass.DxfName == "AECC_CORRIDOR")
                                {
                                    try
                                    {
                                        CorridorSection corridorSection = (CorridorSection)sect;
                                        ObjectId corridorId = corridorSection.GetCorridor();
                                        // corCad comes from the side transaction tr2 and
                                        // hostCorridor from tr on db, so both transactions must be
                                        // open here.
                                        Corridor corCad = (Corridor)xRefEnt;
                                        Corridor hostCorridor = (Corridor)tr.GetObject(corridorId, OpenMode.ForRead);
                                        if (hostCorridor.DisplayName.ToUpper() == corCad.DisplayName.ToUpper())
                                        {
                                            bol_corridor_in_x_refs = true;
                                            // Leaves the model space loop; tr2 is still committed
                                            // and the outer break follows.
                                            break;
                                        }
                                        else
                                        {
                                            bol_corridor_in_x_refs = false;
                                        }

                                    }
                                    catch (System.Exception)
                                    {
                                        bol_corridor_in_x_refs = false;
                                    }

                                }
                            }
                            tr2.Commit();

                        }

                        // Stops at the first xref file with a match; the side database is disposed
                        // as its if block ends.
                        if (bol_corridor_in_x_refs)
                        {
                            break;
                        }

                    }

                }
            }

            // False when no xref block reference is found or no corridor name matches.
            return bol_corridor_in_x_refs;
        }

    }
}
