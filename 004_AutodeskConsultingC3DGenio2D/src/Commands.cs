/*
 * Defines the Genio2D command, which converts layer content described by the settings file into
 * blocks and text. COGO points become block references, polyline segments become stretched blocks
 * or text labels, and polyline vertices receive blocks. SettingsReader supplies one
 * LayerOperationItem per row, and each row is dispatched by its operation code to an Operation
 * method in file order. Source objects are opened and erased through the command's single outer
 * transaction, while the C3DUtilFuncs helpers start and commit transactions of their own. The
 * erasures take effect only when the outer transaction commits after the last row.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Consulting.C3D.Genio2D
{
    /// <summary>
    /// Implements the AutoCAD load and unload hooks, both left empty; the work lives in the
    /// CommandMethod member.
    /// </summary>
    public class Commands : IExtensionApplication
    {

        public void Initialize()
        {
        }

        public void Terminate()
        {
        }

        /*****
         * Runs each row of the settings file on its layer
         * *****/
        [CommandMethod("Genio2D")]
        public void Genio2D()
        {
            SettingsReader settingsReader = new SettingsReader();
            // OperationItems stays null when the settings file is missing, and the reader has
            // already shown a message, so the command simply exits.
            if (settingsReader.OperationItems == null)
            {
                return;
            }

            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Rows run in file order, so a later row on the same layer sees whatever an
                // earlier row left behind, for example nothing after an erasing operation.
                foreach (LayerOperationItem item in settingsReader.OperationItems)
                {
                    switch (item.OperationType)
                    {
                        case OperationTypeEnum.A:
                            OperationA(item, trans);
                            break;
                        case OperationTypeEnum.B:
                            OperationB(item, trans);
                            break;
                        case OperationTypeEnum.C:
                            OperationC(item, trans);
                            break;
                        // D and G share one routine, which checks the code again to decide whether
                        // to erase the polyline.
                        case OperationTypeEnum.D:
                        case OperationTypeEnum.G:
                            OperationDnG(item, trans);
                            break;
                        case OperationTypeEnum.E:
                            OperationE(item, trans);
                            // Code F has no case, so rows with it are read but do nothing.
                            break;
                    }
                }
                // Committing here makes the erasures of points and polylines permanent; the
                // inserted blocks and text were already committed by the helpers.
                trans.Commit();
            }
        }

        /*****
         * Operation code A - Insert block in Cogo Point location
         * *****/
        public static void OperationA(LayerOperationItem item, Transaction trans)
        {
            // Each matching point is replaced by the row's block at its easting and northing, at
            // scale 1, and is then erased.
            ObjectIdCollection cogoIds = C3DUtilFuncs.GetCogoIdsFromLayer(item.LayerName);

            if (cogoIds.Count > 0)
            {
                foreach (ObjectId cogoId in cogoIds)
                {
                    CogoPoint cp = trans.GetObject(cogoId, OpenMode.ForWrite) as CogoPoint;
                    DwgCogoInfo cogoInfo = new DwgCogoInfo(cp);

                    string blockName = item.BlockName;
                    ObjectId blockId = C3DUtilFuncs.GetBlockId(blockName);
                    Point3d insPt = new Point3d(cogoInfo.Easting, cogoInfo.Northing, 0);
                    // A blank text column inserts the block without attributes; otherwise the
                    // comma separated values fill the block's attributes by index.
                    if (item.TextString.Trim() != "")
                    {
                        List<AttributeDefinition> attrDefs = C3DUtilFuncs.GetAttrDefsFromBlock(blockName);
                        List<string> textStrings = item.GetStringValues();
                        for (int i = 0; i < textStrings.Count; i++)
                        {
                            string str = textStrings[i];
                            // {ELEVATION} becomes the point's elevation with at least one integer
                            // digit and exactly three decimals, so 12.3456 gives "12.346" and 0.5
                            // gives "0.500". {ID} becomes the integer parsed from the point
                            // description.
                            textStrings[i] = str.Replace("{ELEVATION}", cogoInfo.Elevation.ToString("#0.000"));
                            textStrings[i] = textStrings[i].Replace("{ID}", cogoInfo.StringPointId.ToString());
                        }
                        C3DUtilFuncs.DrawBlockReferenceWithAttrDefs(blockId, item.LayerName, insPt, textStrings, attrDefs, 1);
                    }
                    else
                    {
                        C3DUtilFuncs.DrawBlockReference(blockId, item.LayerName, insPt, 1);
                    }


                    // Erasure goes through the outer transaction, where the point was opened for
                    // write.
                    cp.Erase();
                }
            }
        }

        /*****
         * Operation code B - Insert block each segment in polyline layer
         * *****/
        public static void OperationB(LayerOperationItem item, Transaction trans)
        {
            // Every straight segment of each polyline on the layer gets the row's block at the
            // segment start, rotated to the segment's direction and stretched along X to its
            // length. The polyline is then erased.
            ObjectIdCollection polyLineIds = C3DUtilFuncs.GetPolylinesFromLayer(item.LayerName);
            if (polyLineIds.Count > 0)
            {
                // The user's angle direction and angle base are saved so they can be put back
                // after both are forced to zero.
                int userAngDir = int.Parse(Application.GetSystemVariable("ANGDIR").ToString());
                double userAngBase = double.Parse(Application.GetSystemVariable("ANGBASE").ToString());
                Application.SetSystemVariable("ANGDIR", 0);
                Application.SetSystemVariable("ANGBASE", 0.0);

                try
                {
                    foreach (ObjectId polyId in polyLineIds)
                    {
                        Polyline poly = trans.GetObject(polyId, OpenMode.ForWrite) as Polyline;
                        // An open polyline with n vertices has n - 1 segments; a closed one has n,
                        // the last joining the final vertex back to the first. Four vertices give
                        // 3 or 4.
                        int nSegs = poly.Closed ? poly.NumberOfVertices : poly.NumberOfVertices - 1;
                        ObjectId blockId = C3DUtilFuncs.GetBlockId(item.BlockName);
                        for (int i = 0; i < nSegs; i++)
                        {
                            DwgLineSegInfo dli = new DwgLineSegInfo(poly, i);
                            // Arcs and zero-length segments are skipped without a block.
                            if (dli.Applicable)
                            {
                                Point3d insPt = new Point3d(dli.StartPt.X, dli.StartPt.Y, 0);
                                // X scale equals the segment length, so a 7.5 unit segment gives X
                                // scale 7.5 and a block one unit long on its X axis spans it
                                // exactly.
                                Scale3d sc = new Scale3d(dli.Distance, 1, 1);

                                C3DUtilFuncs.DrawBlockReference(blockId, item.LayerName, insPt, sc, dli.Angle);
                            }
                        }

                        // The polyline is erased even when some or all of its segments were
                        // skipped.
                        poly.Erase();
                    }
                }
                finally
                {
                    // Restored in the finally block so the user's settings return even if a
                    // segment throws.
                    Application.SetSystemVariable("ANGDIR", userAngDir);
                    Application.SetSystemVariable("ANGBASE", userAngBase);
                }
            }
        }

        /*****
         * Operation code C - Insert block with custom scale in Cogo Point location
         * *****/
        public static void OperationC(LayerOperationItem item, Transaction trans)
        {
            // Like OperationA, but the scale comes from the row's value column and applies both to
            // the block and to the attribute offsets.
            ObjectIdCollection cogoIds = C3DUtilFuncs.GetCogoIdsFromLayer(item.LayerName);

            if (cogoIds.Count > 0)
            {
                foreach (ObjectId cogoId in cogoIds)
                {
                    CogoPoint cp = trans.GetObject(cogoId, OpenMode.ForWrite) as CogoPoint;
                    DwgCogoInfo cogoInfo = new DwgCogoInfo(cp);

                    string blockName = item.BlockName;
                    ObjectId blockId = C3DUtilFuncs.GetBlockId(blockName);
                    Point3d insPt = new Point3d(cogoInfo.Easting, cogoInfo.Northing, 0);
                    if (item.TextString.Trim() != "")
                    {
                        List<AttributeDefinition> attrDefs = C3DUtilFuncs.GetAttrDefsFromBlock(blockName);
                        List<string> textStrings = item.GetStringValues();
                        for (int i = 0; i < textStrings.Count; i++)
                        {
                            string str = textStrings[i];
                            textStrings[i] = str.Replace("{ELEVATION}", cogoInfo.Elevation.ToString("#0.000"));
                            textStrings[i] = textStrings[i].Replace("{ID}", cogoInfo.StringPointId.ToString());
                        }
                        // double.Parse uses the current culture, so the value column must use that
                        // culture's decimal separator; "2.5" gives scale 2.5 where the separator
                        // is a period.
                        C3DUtilFuncs.DrawBlockReferenceWithAttrDefs(blockId, item.LayerName, insPt, textStrings, attrDefs, double.Parse(item.OperationValue));
                    }
                    else
                    {
                        C3DUtilFuncs.DrawBlockReference(blockId, item.LayerName, insPt, double.Parse(item.OperationValue));
                    }

                    cp.Erase();
                }
            }
        }

        /*****
         * Operation code D and G - Insert block in each vertex
         * *****/
        public static void OperationDnG(LayerOperationItem item, Transaction trans)
        {
            // Places the row's block at every vertex of each polyline on the layer at scale 1,
            // keeping the vertex elevation from GetPoint3dAt. Code D then erases the polyline, and
            // code G keeps it.
            ObjectIdCollection polyLineIds = C3DUtilFuncs.GetPolylinesFromLayer(item.LayerName);
            if (polyLineIds.Count > 0)
            {
                foreach (ObjectId polyId in polyLineIds)
                {
                    Polyline poly = trans.GetObject(polyId, OpenMode.ForWrite) as Polyline;
                    int nVerts = poly.NumberOfVertices;
                    ObjectId blockId = C3DUtilFuncs.GetBlockId(item.BlockName);
                    // Vertices, not segments, are counted, so a closed polyline gets no extra
                    // block at its closing point.
                    for (int i = 0; i < nVerts; i++)
                    {
                        Point3d vertex = poly.GetPoint3dAt(i);
                        C3DUtilFuncs.DrawBlockReference(blockId, item.LayerName, vertex, 1);
                    }
                    if (item.OperationType == OperationTypeEnum.D)
                    {
                        poly.Erase();
                    }
                }
            }
        }

        /*****
         * Operation code E - Insert text in each polyline segment
         * *****/
        public static void OperationE(LayerOperationItem item, Transaction trans)
        {
            // Writes the row's text as one MText label per straight segment, anchored at the
            // segment midpoint and rotated to its direction, then erases the polyline.
            ObjectIdCollection polyLineIds = C3DUtilFuncs.GetPolylinesFromLayer(item.LayerName);
            if (polyLineIds.Count > 0)
            {
                int userAngDir = int.Parse(Application.GetSystemVariable("ANGDIR").ToString());
                double userAngBase = double.Parse(Application.GetSystemVariable("ANGBASE").ToString());
                Application.SetSystemVariable("ANGDIR", 0);
                Application.SetSystemVariable("ANGBASE", 0.0);

                try
                {
                    foreach (ObjectId polyId in polyLineIds)
                    {
                        Polyline poly = trans.GetObject(polyId, OpenMode.ForWrite) as Polyline;
                        int nSegs = poly.Closed ? poly.NumberOfVertices : poly.NumberOfVertices - 1;
                        for (int i = 0; i < nSegs; i++)
                        {
                            DwgLineSegInfo dli = new DwgLineSegInfo(poly ,i);
                            if (dli.Applicable)
                            {
                                MText t = new MText();
                                // The style is requested for every segment but created only on the
                                // first call; later calls just return its id.
                                ObjectId styleId = C3DUtilFuncs.CreateTextStyle("Arial_Narrow", "Arial Narrow");
                                if (styleId != ObjectId.Null)
                                {
                                    t.TextStyleId = styleId;
                                    // Zero width gives the text no wrapping width.
                                    t.Width = 0;
                                    t.Height = double.Parse(item.OperationValue);
                                    // Middle left attachment puts the left edge of the text at the
                                    // midpoint, so with the rotation the label runs from the
                                    // middle toward the segment's end point.
                                    t.Attachment = AttachmentPoint.MiddleLeft;
                                    // The text column is used as it stands, with no comma split
                                    // and no placeholder substitution.
                                    t.Contents = item.TextString;
                                    t.Layer = item.LayerName;
                                    t.Rotation = dli.Angle;
                                    t.Location = new Point3d(dli.MidPoint.X, dli.MidPoint.Y, 0);

                                    C3DUtilFuncs.DrawEntityInModelSpace(t);
                                }
                            }
                        }

                        // Erased as in OperationB, after all labels for the polyline are drawn.
                        poly.Erase();
                    }
                }
                finally
                {
                    Application.SetSystemVariable("ANGDIR", userAngDir);
                    Application.SetSystemVariable("ANGBASE", userAngBase);
                }
            }
        }
    }
}
