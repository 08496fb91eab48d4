// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.Runtime: just what Multisheet Builder calls,
// so that the plug-in builds and runs without AutoCAD (see README, "The AutoCAD stand-in").
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0
    }

    /// <summary>Marks a method as the command GlobalName; the host runs it when that name is typed.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>Created and initialized by the host when it loads the plug-in, terminated when it ends.</summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
