/*
 * Reads an entity's layer name in the given database within its own transaction; an id of an
 * object that is not an Entity throws at the cast.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Layer_Functions
{
    public static class Layer_Handler
    {
        public static string GetLayer(Database db, ObjectId id)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                tr.Commit();
                return ent.Layer;
            }
        }
    }
}
