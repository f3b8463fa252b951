// Stand-in for the CAD program's .NET API (GrxCAD.Runtime, GrxCAD.Colors, GrxCAD.Internal):
// only what the plug-in and the stand-in command line use.
using System;

namespace GrxCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0 }

    /// <summary>Names a command; the host registers it when it loads the assembly.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }

        public CommandMethodAttribute(string globalName) : this(null, globalName, CommandFlags.Modal) { }

        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Names the class the host creates and initializes when it loads the assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ExtensionApplicationAttribute : Attribute
    {
        public Type Type { get; }
        public ExtensionApplicationAttribute(Type type) { Type = type; }
    }

    /// <summary>The API's error; its Message is the error status, such as eDuplicateRecordName.</summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    /// <summary>An object's runtime class; DxfName is its DXF entity type.</summary>
    public class RXClass
    {
        public string DxfName { get; }
        public RXClass(string dxfName) { DxfName = dxfName; }
    }
}

namespace GrxCAD.Colors
{
    /// <summary>Colours are not used by the plug-in; the namespace only has to exist.</summary>
    public sealed class Color { }
}

namespace GrxCAD.Internal
{
    /// <summary>Internal services are not used by the plug-in; the namespace only has to exist.</summary>
    public static class Services { }
}
