// Part of the Excel stand-in (stubs/ExcelHost): Excel-DNA's registration of [ExcelFunction]/[ExcelCommand] methods and the
// conversion of worksheet values to and from their parameter and return types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ExcelDna.Integration;

namespace ExcelHost
{
    internal class Registered
    {
        public string Name;
        public MethodInfo Method;   // null for a name registered through xlfRegister that has no .NET method
        public bool IsCommand;
        public double RegisterId;
    }

    internal class FunctionTable
    {
        private readonly Dictionary<string, Registered> _byName = new Dictionary<string, Registered>(StringComparer.OrdinalIgnoreCase);
        private double _lastId;

        public IEnumerable<Registered> All => _byName.Values.OrderBy(r => r.Name);

        /// <summary>Every public static method of the public types that carries [ExcelFunction] or [ExcelCommand].</summary>
        public void RegisterAssembly(Assembly assembly, Action<string> report)
        {
            var types = PublicTypes(assembly);
            var unloadable = new List<string>();
            foreach (var type in types)
            {
                MethodInfo[] methods;
                try { methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static); }
                catch (Exception e) { unloadable.Add(type.Name + " (" + Program.Reason(e) + ")"); continue; }
                foreach (var method in methods)
                {
                    try
                    {
                        var function = method.GetCustomAttribute<ExcelFunctionAttribute>();
                        var command = method.GetCustomAttribute<ExcelCommandAttribute>();
                        if (function != null || command != null)
                            Register((function != null ? function.Name : command.Name) ?? method.Name, method, function == null);
                    }
                    catch (Exception e) { report("cannot register " + type.FullName + "." + method.Name + ": " + Program.Reason(e)); }
                }
            }
            if (unloadable.Count > 0)
                report("cannot load " + unloadable.Count + " types, so their functions are not registered: " + string.Join(", ", unloadable));
        }

        /// <summary>The public types; where some cannot load (their base classes are missing here), the others.</summary>
        public static IEnumerable<Type> PublicTypes(Assembly assembly)
        {
            try { return assembly.GetExportedTypes(); }
            catch (Exception)
            {
                try { return assembly.GetTypes().Where(t => t.IsPublic); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null && t.IsPublic); }
            }
        }

        public double Register(string name, MethodInfo method, bool isCommand)
        {
            var entry = new Registered { Name = name, Method = method, IsCommand = isCommand, RegisterId = ++_lastId };
            _byName[name] = entry;
            return entry.RegisterId;
        }

        public Registered Find(string name)
        {
            Registered entry;
            return _byName.TryGetValue(name, out entry) ? entry : null;
        }

        public Registered FindById(double id)
        {
            return _byName.Values.FirstOrDefault(r => r.RegisterId == id);
        }

        public bool Unregister(double id)
        {
            var entry = FindById(id);
            return entry != null && _byName.Remove(entry.Name);
        }
    }

    /// <summary>Excel-DNA's marshalling between worksheet values (double, string, bool, ExcelError, ExcelEmpty, ExcelMissing,
    /// object[,]) and .NET parameter and return types.</summary>
    internal static class Marshalling
    {
        /// <summary>The argument for one parameter, or an ExcelError when the value does not fit its type (the call then gives #VALUE!).</summary>
        public static object ToParameter(object value, ParameterInfo p)
        {
            var type = p.ParameterType;
            if (value is ExcelMissing)
            {
                if (p.HasDefaultValue && p.DefaultValue != null && !(p.DefaultValue is DBNull) && !(p.DefaultValue is Missing))
                    return p.DefaultValue;
                if (type == typeof(object)) return ExcelMissing.Value;
                if (type == typeof(string)) return "";
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(object) || type == typeof(ExcelReference) && value is ExcelReference)
                return value;
            if (type == typeof(object[,]))
                return value as object[,] ?? new[,] { { value } };
            if (type.IsArray)
            {
                var cells = value as object[,] ?? new[,] { { value } };
                var element = type.GetElementType();
                var rank = type.GetArrayRank();
                var array = rank == 2 ? Array.CreateInstance(element, cells.GetLength(0), cells.GetLength(1)) : Array.CreateInstance(element, cells.Length);
                var i = 0;
                foreach (var cell in cells)
                {
                    var v = ToScalar(cell, element);
                    if (v is ExcelError && element != typeof(object)) return ExcelError.ExcelErrorValue;
                    if (rank == 2) array.SetValue(v, i / cells.GetLength(1), i % cells.GetLength(1)); else array.SetValue(v, i);
                    i++;
                }
                return array;
            }
            var range = value as object[,];
            return ToScalar(range != null ? range[0, 0] : value, type);
        }

        private static object ToScalar(object v, Type type)
        {
            if (type == typeof(object)) return v;
            if (v is ExcelError) return ExcelError.ExcelErrorValue;
            try
            {
                if (type == typeof(string))
                    return v is ExcelEmpty ? "" : v is bool ? ((bool)v ? "TRUE" : "FALSE") : Convert.ToString(v, CultureInfo.InvariantCulture);
                if (type == typeof(bool))
                {
                    if (v is string) return bool.Parse((string)v);
                    return !(v is ExcelEmpty) && Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
                }
                if (type == typeof(DateTime))
                    return v is string ? DateTime.Parse((string)v, CultureInfo.CurrentCulture) : DateTime.FromOADate(v is ExcelEmpty ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture));
                var d = v is ExcelEmpty ? 0d : v is string ? double.Parse((string)v, CultureInfo.CurrentCulture) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
                return Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return ExcelError.ExcelErrorValue;
            }
        }

        /// <summary>A returned value as a cell keeps it: numbers and dates as double, an array as its top-left value.</summary>
        public static object FromReturn(object value)
        {
            switch (value)
            {
                case null: return ExcelEmpty.Value;
                case ExcelMissing _: return ExcelEmpty.Value;
                case DateTime d: return d.ToOADate();
                case bool _: return value;
                case string _: return value;
                case ExcelError _: return value;
                case ExcelEmpty _: return value;
                case ExcelReference r: return FromReturn(r.GetValue());
                case Array a: return a.Length == 0 ? (object)ExcelError.ExcelErrorNA : FromReturn(a.Cast<object>().First());
                case IConvertible c: return c.ToDouble(CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
