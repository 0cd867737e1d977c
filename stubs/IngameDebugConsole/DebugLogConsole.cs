// Stand-in for IngameDebugConsole's DebugLogConsole: commands registered by name with typed parameters;
// a typed line "name arg1 arg2" is split (quotes keep spaces), its arguments parsed to the registered
// types (invariant culture) and the command invoked. Mistakes are logged, never thrown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace IngameDebugConsole {
    public static class DebugLogConsole {
        class Command {
            public string description;
            public Delegate method;
            public Type[] parameters;
        }

        static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        static void Add(string command, string description, Delegate method, params Type[] parameters) {
            if (string.IsNullOrWhiteSpace(command) || method == null) {
                Debug.LogError("Can't add a command without a name or a method");
                return;
            }
            // This stub keeps one command per name, so registering the same name again replaces
            // it. The library keeps commands of the same name with different parameter counts
            // apart.
            commands[command.Trim()] = new Command { description = description, method = method, parameters = parameters };
        }

        public static void AddCommand(string command, string description, Action method) => Add(command, description, method);
        public static void AddCommand<T1>(string command, string description, Action<T1> method) => Add(command, description, method, typeof(T1));
        public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method) => Add(command, description, method, typeof(T1), typeof(T2));
        public static void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method) => Add(command, description, method, typeof(T1), typeof(T2), typeof(T3));

        /// <summary>Whether a command of this name is registered (names ignore case).</summary>
        public static bool HasCommand(string command) => command != null && commands.ContainsKey(command.Trim());

        /// <summary>Parses and runs a typed line; problems are logged.</summary>
        public static void ExecuteCommand(string command) {
            var words = Split(command);
            if (words.Count == 0) return;
            if (!commands.TryGetValue(words[0], out var c)) {
                Debug.LogWarning($"Can't find command: {words[0]}");
                return;
            }
            if (words.Count - 1 != c.parameters.Length) {
                Debug.LogWarning($"Command {words[0]} takes {c.parameters.Length} argument(s), got {words.Count - 1}: {Usage(words[0], c)}");
                return;
            }
            var args = new object[c.parameters.Length];
            for (int i = 0; i < args.Length; i++) {
                if (!TryParse(words[i + 1], c.parameters[i], out args[i])) {
                    Debug.LogWarning($"Couldn't parse '{words[i + 1]}' as {c.parameters[i].Name} for command {words[0]}: {Usage(words[0], c)}");
                    return;
                }
            }
            try {
                c.method.DynamicInvoke(args);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static string Usage(string name, Command c) {
            var sb = new StringBuilder(name);
            foreach (var p in c.parameters) sb.Append(' ').Append('[').Append(p.Name).Append(']');
            if (!string.IsNullOrEmpty(c.description)) sb.Append(" - ").Append(c.description);
            return sb.ToString();
        }

        static List<string> Split(string line) {
            var words = new List<string>();
            if (line == null) return words;
            int i = 0;
            while (i < line.Length) {
                while (i < line.Length && char.IsWhiteSpace(line[i])) i++;
                if (i >= line.Length) break;
                var sb = new StringBuilder();
                if (line[i] == '"' || line[i] == '\'') {
                    char quote = line[i++];
                    while (i < line.Length && line[i] != quote) sb.Append(line[i++]);
                    i++;
                } else {
                    while (i < line.Length && !char.IsWhiteSpace(line[i])) sb.Append(line[i++]);
                }
                words.Add(sb.ToString());
            }
            return words;
        }

        static bool TryParse(string s, Type type, out object value) {
            value = null;
            if (type == typeof(bool)) {
                if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) value = true;
                else if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) value = false;
                return value != null;
            }
            try {
                // The library has parsers for types such as enums and vectors. This stub parses
                // only what Convert.ChangeType can convert from a string, so an enum argument
                // fails here.
                value = Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                return true;
            } catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException) {
                return false;
            }
        }
    }
}
