// Stand-in for the ZWCAD host, not ZWCAD itself: loads a plug-in (as NETLOAD does), stores an Xrecord in a new
// drawing's named-objects dictionary and runs a command by its CommandMethod name.
//   mono ZwCAD.exe PLUGIN.dll COMMAND [XRECORD VALUE...]
using System;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace ZwCAD
{
    public static class Host
    {
        public static void Main(string[] args)
        {
            Assembly plugin = Assembly.LoadFrom(args[0]);
            Database db = (Application.DocumentManager.MdiActiveDocument = new Document()).Database;
            if (args.Length > 2)
            {
                DBDictionary entry = new DBDictionary();
                entry.SetAt(args[2], new Xrecord { Data = new ResultBuffer(args.Skip(3).Select(v => new TypedValue(v)).ToArray()) });
                // Written while opened ForRead, which this stub allows and ZWCAD refuses.
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    ((DBDictionary)acTrans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead)).SetAt(args[2], entry);
                    acTrans.Commit();
                }
            }
            MethodInfo command = plugin.GetTypes().SelectMany(t => t.GetMethods())
                .Single(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == args[1]);
            command.Invoke(Activator.CreateInstance(command.DeclaringType), null);
        }
    }
}
