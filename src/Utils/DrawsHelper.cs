/*
 * Erases CAD entities in the active document, either from a given list of object ids or every
 * entity on a named layer after an optional Yes/No confirmation. Both paths erase inside one
 * transaction committed at the end, then refresh the editor display. The layer path finds its
 * layer through LayersHelper.getLayerIDbyName before selecting.
 */
using System.Collections.Generic;
using GrxCAD.EditorInput;
using GrxCAD.ApplicationServices;
using GrxCAD.Runtime;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.Colors;
using System.Windows.Forms;

namespace Utils
{
    public class DrawsHelper
    {
        /// <summary>
        /// Always returns true. An exception while opening any id leaves the method before Commit,
        /// so the transaction is disposed uncommitted and its erasures are not kept.
        /// </summary>
        public static bool DeleteAllEntities(List<ObjectId> oids)
        {
            Document acDoc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor acDocEd = acDoc.Editor;

            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                foreach (ObjectId oid in oids)
                {
                    DBObject entity = tr.GetObject(oid, OpenMode.ForWrite);
                    if (entity != null)
                        entity.Erase(true);
                }

                tr.Commit();
            }

            acDocEd.UpdateScreen();
            return true;
        }
        /// <summary>
        /// Clears a layer, asking the user first unless msg is empty.
        /// </summary>
        public static bool DeleteAllEntitiesOnLayer(string layerName, string msg, string title)
        {
            Document acDoc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor acDocEd = acDoc.Editor;
            return DeleteEntitiesOnLayer(acDoc, acDocEd, layerName, msg, title);

        }
        /// <summary>
        /// Returns false only when the user answers No; a missing layer, an empty selection or a
        /// completed erase all return true.
        /// </summary>
        private static bool DeleteEntitiesOnLayer(Document doc, Editor ed,
                                        string layerName, string msg, string title)
        {
            bool confirmed = true;
            ObjectId layer = LayersHelper.getLayerIDbyName(layerName);
            if (layer != ObjectId.Null)
            {

                // DXF group code 8 filters by layer name, so SelectAll picks every entity on that
                // layer across the drawing.
                SelectionFilter filterLayer =
                            new SelectionFilter(new TypedValue[] {
                            new TypedValue(8,layerName) });
                PromptSelectionResult resultLayer = ed.SelectAll(filterLayer);
                // SelectAll reports a status other than OK when nothing matches, which skips the
                // prompt and leaves the result true.
                if (resultLayer.Status == PromptStatus.OK)
                {
                    ObjectIdCollection idsLayer =
                                   new ObjectIdCollection(resultLayer.Value.GetObjectIds());

                    if (idsLayer.Count > 0)
                    {
                        if (msg == "" || MessageBox.Show(msg, title,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                            == System.Windows.Forms.DialogResult.Yes)
                        {
                            using (Transaction tr =
                                doc.TransactionManager.StartTransaction())
                            {
                                foreach (ObjectId id in idsLayer)
                                {
                                    DBObject entity =
                                        tr.GetObject(id, OpenMode.ForWrite);
                                    if (entity != null)
                                    {
                                        entity.Erase(true);
                                    }
                                }

                                tr.Commit();
                            }

                            ed.UpdateScreen();
                            // Processes pending window messages so the screen update and the
                            // closed message box are handled before the caller continues.
                            System.Windows.Forms.Application.DoEvents();
                        }
                        else
                        {
                            confirmed = false;
                        }
                    }
                }
            }
            return confirmed;
        }
    }
}
