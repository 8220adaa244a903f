using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Consulting.C3D.Genio2D
{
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

                if (table.Has(_blockName))
                {
                    blockId = table[_blockName];
                }
                trans.Commit();
            }

            return blockId;
        }

        public static ObjectId CreateTextStyle(string styleName, string fontName)
        {
            ObjectId styleId = ObjectId.Null;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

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
                        TextStyleTableRecord selStyle = trans.GetObject(db.Textstyle, OpenMode.ForWrite) as TextStyleTableRecord;
                        FontDescriptor fontDesc = selStyle.Font;

                        FontDescriptor newFontDesc = new FontDescriptor(fontName, false, false, fontDesc.CharacterSet, fontDesc.PitchAndFamily);
                        style.Font = newFontDesc;

                        Alert("New text style [" + styleName + "] created successfully!");
                        ed.Regen();
                        trans.Commit();
                    }
                    styleId = modelTextTable[styleName];
                }
            }


            return styleId;
        }

        public static ObjectIdCollection GetCogoIdsFromLayer(string layerName)
        {
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectIdCollection retval = new ObjectIdCollection();

            // start a transaction
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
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
    }
}
