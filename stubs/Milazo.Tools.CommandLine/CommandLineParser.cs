/*
 * Stand-in for Milazo.Tools.CommandLine, the command-line parser that CommandSettings uses (no
 * registry serves it). Only the members CommandSettings calls, written from those calls:
 * switches start with '/' or '-' and are matched without case to the [Switch] attributes of the
 * settings' properties. A switch with a fixed value sets it; any other switch takes its value from
 * after a ':' or '=' (/lang:0407, /path=C:\x) or else from the next argument, which the
 * [ValidateArgument] methods of that switch must accept before it is set. Unconsumed arguments
 * are kept in GlobalUnconsumedArguments, or refused, as the ParserInfo says.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Milazo.Tools.CommandLine
{
    public enum UnconsumedArgumentMode
    {
        Error,
        Allow
    }

    public class ParserInfo
    {
        public static ParserInfo Default
        {
            get { return new ParserInfo(); }
        }

        public char[] SwitchChars { get; set; } = new[] { '/', '-' };

        /// <summary>When true, a switch value may itself begin with a switch character.</summary>
        public bool AllowSwitchCharsInArguments { get; set; }

        public UnconsumedArgumentMode UnconsumedArgumentMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class SwitchAttribute : Attribute
    {
        public SwitchAttribute(string name)
        {
            Name = name;
        }

        public SwitchAttribute(string name, object value) : this(name)
        {
            Value = value;
            HasValue = true;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
        public bool HasValue { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ValidateArgumentAttribute : Attribute
    {
        public ValidateArgumentAttribute(string switchName)
        {
            SwitchName = switchName;
        }

        public string SwitchName { get; private set; }
    }

    public abstract class SettingsBase<T> where T : SettingsBase<T>
    {
        public string[] GlobalUnconsumedArguments { get; set; }
    }

    public static class CommandLineParser
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T GetSettings<T>(T settings, ParserInfo info, string[] args) where T : SettingsBase<T>
        {
            var switches = new Dictionary<string, List<KeyValuePair<PropertyInfo, SwitchAttribute>>>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in typeof(T).GetProperties(Members))
            {
                foreach (SwitchAttribute attribute in property.GetCustomAttributes(typeof(SwitchAttribute), true))
                {
                    if (!switches.ContainsKey(attribute.Name))
                    {
                        switches[attribute.Name] = new List<KeyValuePair<PropertyInfo, SwitchAttribute>>();
                    }
                    switches[attribute.Name].Add(new KeyValuePair<PropertyInfo, SwitchAttribute>(property, attribute));
                }
            }

            var validators = typeof(T).GetMethods(Members)
                .SelectMany(method => method.GetCustomAttributes(typeof(ValidateArgumentAttribute), true)
                    .Cast<ValidateArgumentAttribute>()
                    .Select(attribute => new KeyValuePair<string, MethodInfo>(attribute.SwitchName, method)))
                .ToList();

            var unconsumed = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string name = IsSwitch(arg, info) ? arg.Substring(1) : null;
                string inline = null;
                int separator = name == null ? -1 : name.IndexOfAny(new[] { ':', '=' });
                if (separator > 0)
                {
                    inline = name.Substring(separator + 1);
                    name = name.Substring(0, separator);
                }
                var switchValidators = name == null ? new List<MethodInfo>()
                    : validators.Where(v => String.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase)).Select(v => v.Value).ToList();

                if (name != null && switches.ContainsKey(name))
                {
                    foreach (var target in switches[name])
                    {
                        object value;
                        if (target.Value.HasValue)
                        {
                            value = target.Value.Value;
                        }
                        else
                        {
                            string text = inline ?? TakeValue(args, ref i, info, arg);
                            Validate(settings, switchValidators, arg, text);
                            value = Convert(text, target.Key.PropertyType);
                        }
                        Set(settings, target.Key, value);
                    }
                }
                else
                {
                    unconsumed.Add(arg);
                }
            }

            if (unconsumed.Any() && info.UnconsumedArgumentMode != UnconsumedArgumentMode.Allow)
            {
                throw new ArgumentException("Unrecognized command-line arguments: " + String.Join(" ", unconsumed));
            }

            settings.GlobalUnconsumedArguments = (settings.GlobalUnconsumedArguments ?? new string[0]).Concat(unconsumed).ToArray();
            return settings;
        }

        private static bool IsSwitch(string arg, ParserInfo info)
        {
            return arg.Length > 1 && info.SwitchChars.Contains(arg[0]);
        }

        private static string TakeValue(string[] args, ref int i, ParserInfo info, string arg)
        {
            if (i + 1 >= args.Length || (!info.AllowSwitchCharsInArguments && IsSwitch(args[i + 1], info)))
            {
                throw new ArgumentException("The switch requires a value: " + arg);
            }
            return args[++i];
        }

        private static void Validate(object settings, List<MethodInfo> validators, string arg, string value)
        {
            foreach (var validator in validators)
            {
                if (!(bool)Invoke(() => validator.Invoke(settings, new object[] { value })))
                {
                    throw new ArgumentException(String.Format("Invalid value for {0}: '{1}'", arg, value));
                }
            }
        }

        private static object Convert(string text, Type type)
        {
            return type == typeof(string) ? text : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static void Set(object settings, PropertyInfo property, object value)
        {
            Invoke(() => property.SetValue(settings, value, null));
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static void Invoke(Action call)
        {
            Invoke(() => { call(); return null; });
        }
    }
}
