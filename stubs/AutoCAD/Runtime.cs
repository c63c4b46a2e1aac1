// Stand-in for AutoCAD: Autodesk.AutoCAD.Runtime, Geometry, Colors and Internal, as far as the plug-in calls them.
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    public enum CommandFlags
    {
        Redraw = 0x40
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// This stub drops flags, whereas AutoCAD's attribute keeps it in its Flags property.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin)
        {
            Origin = origin;
        }

        public Point3d Origin { get; }
    }

    /// <summary>A transform holding a displacement only: the stand-in's blocks are neither rotated nor scaled.</summary>
    public struct Matrix3d
    {
        private readonly Point3d origin;

        public static Matrix3d Displacement(Point3d to)
        {
            return new Matrix3d(to);
        }

        private Matrix3d(Point3d to)
        {
            origin = to;
        }

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(origin);
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public class Color
    {
        public Color(short colorIndex)
        {
            ColorIndex = colorIndex;
        }

        public short ColorIndex { get; }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static void SelectObjects(ObjectId[] ids)
        {
            Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(ids);
        }
    }
}
