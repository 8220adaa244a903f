/*
 * Static helpers that wrap the active drawing's database for the Genio2D commands. They look up
 * names in the layer and block tables, create a text style, collect COGO points or model space
 * polylines by exact layer name, and insert block references, attributes and other entities into
 * model space. Each helper starts and commits its own transaction on the active document's
 * database, and hands back only ObjectIds or plain lists. The insertion helpers build on one
 * another: both block overloads end in DrawEntityInModelSpace. DrawBlockReferenceWithAttrDefs
 * first inserts the block, then reopens it in a second transaction to attach attributes.
 */
using System.Collections.Generic;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Consulting.C3D.Genio2D
{
    /// <summary>
    /// Stateless; every member reads the database of whichever document is active at the moment of
    /// the call.
    /// </summary>
    public class C3DUtilFuncs
    {
        /// <summary>
        /// this function returns ObjectId of an existing layer in current database
        /// </summary>
        /// <param name="_layerName">layerName</param>
        /// <returns>ObjectId of the layer</returns>
        public static ObjectId GetLayerId(string _layerName)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId layerId = ObjectId.Null;

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // get layer table
                LayerTable table = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead);

                // A missing layer leaves layerId as ObjectId.Null, which is what the caller
                // receives instead of an exception.
                if (table.Has(_layerName))
                {
                    layerId = table[_layerName];
                }

                // close transaction
                trans.Commit();
            }

            return layerId;
        }

        /// <summary>
        /// command line write
        /// </summary>
        /// <param name="msg">string to be written to command line</param>
        public static void Alert(string msg)
        {
            // The leading carriage return and line feed start each message on its own command line
            // row instead of appending it to the current prompt text.
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\r\n" + msg);
        }

       

        /// <summary>
        /// this function returns ObjectId of an existing block in current database
        /// </summary>
        /// <param name="_blockName">blockName</param>
        /// <returns>ObjectId of the block</returns>
        public static ObjectId GetBlockId(string _blockName)
        {
            ObjectId blockId = ObjectId.Null;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // obtain block table
                BlockTable table = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead, false);

                // As with layers, an unknown block name yields ObjectId.Null rather than an error.
                if (table.Has(_blockName))
                {
                    blockId = table[_blockName];
                }
                trans.Commit();
            }

            return blockId;
        }

        /// <summary>
        /// Returns the id of the named text style, creating it first when the table lacks it. An
        /// existing style is returned untouched, so repeated calls with the same name create it
        /// once and show the success message once.
        /// </summary>
        public static ObjectId CreateTextStyle(string styleName, string fontName)
        {
            ObjectId styleId = ObjectId.Null;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // The document lock is held for the whole transaction because the text style table is
            // opened for write.
            using (doc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    TextStyleTable modelTextTable = trans.GetObject(db.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;
                    if (modelTextTable.Has(styleName) == false)
                    {
                        TextStyleTableRecord style = new TextStyleTableRecord();
                        style.Name = styleName;
                        modelTextTable.Add(style);
                        trans.AddNewlyCreatedDBObject(style, true);
                        // The new style borrows the character set and pitch and family of the
                        // drawing's current text style, so only the face name differs; bold and
                        // italic are both off.
                        TextStyleTableRecord selStyle = trans.GetObject(db.Textstyle, OpenMode.ForWrite) as TextStyleTableRecord;
                        FontDescriptor fontDesc = selStyle.Font;

                        FontDescriptor newFontDesc = new FontDescriptor(fontName, false, false, fontDesc.CharacterSet, fontDesc.PitchAndFamily);
                        style.Font = newFontDesc;

                        Alert("New text style [" + styleName + "] created successfully!");
                        // A regeneration follows the creation so the display picks up the new
                        // style.
                        ed.Regen();
                    }
                    // Read after the if block so this one line returns the id for both a new and
                    // an existing style.
                    styleId = modelTextTable[styleName];
                    trans.Commit();
                }
            }


            return styleId;
        }

        /// <summary>
        /// Walks every COGO point in the Civil document and keeps those whose layer string equals
        /// layerName exactly, with case-sensitive comparison. The result is empty, not null, when
        /// nothing matches.
        /// </summary>
        public static ObjectIdCollection GetCogoIdsFromLayer(string layerName)
        {
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectIdCollection retval = new ObjectIdCollection();

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Each point is opened read only just to test its layer; callers reopen the
                // returned ids in their own transaction for write.
                foreach (ObjectId objId in civilDoc.CogoPoints)
                {
                    CogoPoint cp = trans.GetObject(objId, OpenMode.ForRead) as CogoPoint;
                    if (cp.Layer == layerName)
                    {
                        retval.Add(objId);
                    }
                }
                trans.Commit();
            }

            return retval;
        }

        /// <summary>
        /// this function returns ObjectIds of the model space polylines on a layer
        /// </summary>
        /// <param name="layerName">layerName</param>
        /// <returns>ObjectIds of the polylines</returns>
        public static ObjectIdCollection GetPolylinesFromLayer(string layerName)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectIdCollection retval = new ObjectIdCollection();

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable table = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                // Only model space is scanned, so polylines in paper space layouts or inside block
                // definitions are not returned.
                foreach (ObjectId objId in modelSpace)
                {
                    // The as cast yields null for any entity that is not a lightweight Polyline,
                    // such as lines, arcs or 3D polylines, and the null check skips them.
                    Polyline poly = trans.GetObject(objId, OpenMode.ForRead) as Polyline;
                    // Layer names are compared with ==, so the match is exact and case-sensitive.
                    if (poly != null && poly.Layer == layerName)
                    {
                        retval.Add(objId);
                    }
                }
                trans.Commit();
            }

            return retval;
        }

        /// <summary>
        /// this function returns the attribute definitions of an existing block
        /// </summary>
        /// <param name="_blockName">blockName</param>
        /// <returns>attribute definitions of the block</returns>
        public static List<AttributeDefinition> GetAttrDefsFromBlock(string _blockName)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            List<AttributeDefinition> retval = new List<AttributeDefinition>();

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord block = (BlockTableRecord)trans.GetObject(GetBlockId(_blockName), OpenMode.ForRead);
                // Definitions come back in the block definition's enumeration order.
                // DrawBlockReferenceWithAttrDefs pairs them with text values by that index, so
                // reordering the definitions in the block changes which value lands in which
                // attribute.
                foreach (ObjectId objId in block)
                {
                    AttributeDefinition attrDef = trans.GetObject(objId, OpenMode.ForRead) as AttributeDefinition;
                    if (attrDef != null)
                    {
                        retval.Add(attrDef);
                    }
                }
                trans.Commit();
            }

            return retval;
        }

        /// <summary>
        /// Uniform scale with zero rotation, the form used for point and vertex insertions.
        /// </summary>
        public static ObjectId DrawBlockReference(ObjectId blockId, string layerName, Point3d insPt, double scale)
        {
            return DrawBlockReference(blockId, layerName, insPt, new Scale3d(scale), 0);
        }

        /// <summary>
        /// Rotation is in radians. Scale may differ per axis, which segment insertion uses to
        /// stretch a block along X only.
        /// </summary>
        public static ObjectId DrawBlockReference(ObjectId blockId, string layerName, Point3d insPt, Scale3d scale, double rotation)
        {
            BlockReference blockRef = new BlockReference(insPt, blockId);
            blockRef.Layer = layerName;
            blockRef.ScaleFactors = scale;
            blockRef.Rotation = rotation;

            return DrawEntityInModelSpace(blockRef);
        }

        /// <summary>
        /// this function inserts a block with one attribute per definition, the text of the same index as its value
        /// </summary>
        public static ObjectId DrawBlockReferenceWithAttrDefs(ObjectId blockId, string layerName, Point3d insPt, List<string> textStrings, List<AttributeDefinition> attrDefs, double scale)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            // The bare reference is inserted and committed first; its attributes are then added in
            // a separate transaction that reopens it for write.
            ObjectId blockRefId = DrawBlockReference(blockId, layerName, insPt, scale);

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockReference blockRef = (BlockReference)trans.GetObject(blockRefId, OpenMode.ForWrite);
                // One attribute reference is created per definition, however many text values were
                // supplied.
                for (int i = 0; i < attrDefs.Count; i++)
                {
                    AttributeReference attrRef = new AttributeReference();
                    attrRef.Tag = attrDefs[i].Tag;
                    // Position is the insertion point plus the definition offset times scale, with
                    // no rotation applied, matching the zero rotation of the insertion above. For
                    // example, insPt (100, 200), offset (1.5, -0.5) and scale 2 give (103, 199,
                    // 0).
                    attrRef.Position = new Point3d(insPt.X + attrDefs[i].Position.X * scale, insPt.Y + attrDefs[i].Position.Y * scale, 0);
                    // Missing values fall back to the definition's default text, and values beyond
                    // the definition count are ignored. With three definitions and two strings,
                    // the third attribute keeps its default.
                    attrRef.TextString = i < textStrings.Count ? textStrings[i] : attrDefs[i].TextString;
                    attrRef.Layer = layerName;
                    // The attribute is appended to the reference and then registered as a new
                    // object, so the commit saves it together with the reference.
                    blockRef.AttributeCollection.AppendAttribute(attrRef);
                    trans.AddNewlyCreatedDBObject(attrRef, true);
                }
                trans.Commit();
            }

            return blockRefId;
        }

        /// <summary>
        /// this function adds an entity to model space
        /// </summary>
        /// <param name="entity">new entity</param>
        /// <returns>ObjectId of the entity</returns>
        public static ObjectId DrawEntityInModelSpace(Entity entity)
        {
            ObjectId entityId = ObjectId.Null;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable table = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Model space is opened for write because the entity is appended to it.
                BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                // The entity must be new and not yet in a database; after the commit the database
                // holds it, and the caller should keep only the returned id.
                entityId = modelSpace.AppendEntity(entity);
                trans.AddNewlyCreatedDBObject(entity, true);
                trans.Commit();
            }

            return entityId;
        }
    }
}
