// Stand-in for Excel-DNA's registration attributes (ExcelDna.Integration.dll): ExcelFunction, ExcelArgument, ExcelCommand.
using System;

namespace ExcelDna.Integration
{
    /// <summary>Marks a public static method as a worksheet function; the host registers it under Name or the method name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Name;
        public string Description;
        public string Category;
        public string HelpTopic;
        public bool IsHidden;
        public bool IsExceptionSafe;
        public bool IsMacroType;
    }

    /// <summary>Describes one argument; with AllowReference a cell argument arrives as an ExcelReference instead of its value.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class ExcelArgumentAttribute : Attribute
    {
        public string Name;
        public string Description;
        public bool AllowReference;
    }

    /// <summary>Marks a public static method as a macro command; the host registers it under Name or the method name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelCommandAttribute : Attribute
    {
        public string Name;
        public string MenuText;
    }
}
