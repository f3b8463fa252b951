/*
 * Static helpers over the layer table of the working database: looking up a layer id by name,
 * creating a layer when none is found, selecting entities by type and layer, and opening an object
 * read-only. Each method opens and ends its own transaction, so none relies on an outer one. The
 * two lookups scan the table the same way, but FindLayerId swallows errors and returns
 * ObjectId.Null, while getLayerIDbyName lets exceptions propagate.
 */
using System;
using GrxCAD.EditorInput;
using GrxCAD.ApplicationServices;
using GrxCAD.Runtime;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.Colors;
using GrxCAD.Internal;
using NestingApp;

namespace Utils
{
    public class LayersHelper
    {
        /// <summary>
        /// Opens the object even when erased or on a locked layer; any exception aborts the
        /// transaction and yields null instead of throwing.
        /// </summary>
        public static DBObject OpenObjectForRead(ObjectId objectId)
        {
            Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            DBObject result;
            try
            {
                result = transaction.GetObject(objectId, OpenMode.ForRead, true, true);
                transaction.Commit();
            }
            catch (System.Exception)
            {
                transaction.Abort();
                result = null;
            }
            finally
            {
                transaction.Dispose();
            }

            return result;
        }
        /// <summary>
        /// Linear scan comparing names with string ==, which is ordinal and case-sensitive. Returns
        /// ObjectId.Null when no record matches or when any exception occurs.
        /// </summary>
        public static ObjectId FindLayerId(string layerName)
        {
            ObjectId result = ObjectId.Null;

            // The layer table and each record are opened in the same transaction, so the table is
            // still open while its record ids are enumerated.
            Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            try
            {
                LayerTable layerTable = (LayerTable)transaction.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForRead);

                foreach (ObjectId objectId in layerTable)
                {
                    LayerTableRecord layerRecord = (LayerTableRecord)transaction.GetObject(objectId, OpenMode.ForRead);

                    if (layerRecord.Name == layerName)
                    {
                        result = layerRecord.ObjectId;
                        break;
                    }
                }
                transaction.Commit();
            }
            catch (System.Exception)
            {
                transaction.Abort();
            }
            finally
            {
                if(transaction != null)
                    transaction.Dispose();
            }
            

            return result;
        }

        /// <summary>
        /// Returns the existing layer's id when FindLayerId finds one; otherwise adds a new record
        /// to the working database's layer table.
        /// </summary>
        public static ObjectId createLayer(string layerName)
        {
            ObjectId existingId = FindLayerId(layerName);
            if (existingId != ObjectId.Null)
                return existingId;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            try
            {
                Database acCurDb = HostApplicationServices.WorkingDatabase;
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    ObjectId id = ObjectId.Null;
                    LayerTable acLyrTbl;
                    acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                    //to add a new layer  update alayertable
                    //must have atleast 1 linetype loaded
                    LinetypeTable acLinTbl;
                    acLinTbl = acTrans.GetObject(acCurDb.LinetypeTableId, OpenMode.ForWrite) as LinetypeTable;
                    LayerTableRecord acLyrTblRec = new LayerTableRecord();
                    acLyrTblRec.Name = layerName;
                    // If the table already holds the name although FindLayerId did not match it,
                    // id stays ObjectId.Null and that is returned without adding a layer.
                    if (acLyrTbl.Has(acLyrTblRec.Name) == false)
                    {
                        // The table was opened for read and must be upgraded to write before Add.
                        acLyrTbl.UpgradeOpen();
                        acLyrTbl.Add(acLyrTblRec);
                        // Registers the new record with the transaction so it is committed along
                        // with the table change.
                        acTrans.AddNewlyCreatedDBObject(acLyrTblRec, true);
                        id = acLyrTblRec.ObjectId;
                    }


                    acTrans.Commit();
                    acLyrTblRec.Dispose();
                    return id;
                }
            }
            catch (GrxCAD.Runtime.Exception ex)
            {
                // Ignore Exception message "eDuplicateRecordName". It means that this Layer already exists in this drawing
                if (ex.Message != "eDuplicateRecordName")
                {
                    ed.WriteMessage("\nError in createLayer: " + ex.Message);
                }
                // Only GrxCAD runtime exceptions are caught here and turned into ObjectId.Null;
                // other exception types propagate to the caller.
                return ObjectId.Null;
            }

        }

        /// <summary>
        /// Never returns null: an empty collection comes back when the selection fails or nothing
        /// matches.
        /// </summary>
        public static ObjectIdCollection getEntitiesOnLayer(string strLayer, string strObject)
        {
            Editor edi = Application.DocumentManager.MdiActiveDocument.Editor;
            // Group code 0 filters by entity type name and 8 by layer name, so an entity must
            // match both.
            TypedValue[] tvs = new TypedValue[]
            {
                new TypedValue(0, strObject),
                new TypedValue( 8, strLayer )
            };

            // get all entities on given layer
            PromptSelectionResult selRes = edi.SelectAll(new SelectionFilter(tvs));

            if (selRes.Status != PromptStatus.OK)
                return new ObjectIdCollection();

            return new ObjectIdCollection(selRes.Value.GetObjectIds());
        }

        /// <summary>
        /// Same ordinal, case-sensitive scan as FindLayerId, but the table is opened with the
        /// openErased and forceOpenOnLockedLayer flags set, and exceptions are not caught.
        /// </summary>
        public static ObjectId getLayerIDbyName(string layerName)
        {
            ObjectId result = ObjectId.Null;
            Database acCurDb = HostApplicationServices.WorkingDatabase;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl;
                acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead, true, true) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec;
                    acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForRead) as LayerTableRecord;

                    if (acLyrTblRec.Name == layerName)
                    {
                        result = acLyrTblRec.ObjectId;
                        break;
                    }
                }

                acTrans.Commit();
            }
            return result;
        }
    }
}
