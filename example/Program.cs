/*
 * Loads SelneRa.dll from the executable's folder and makes one instance of every concrete
 * GH_Component type in it that has a parameterless constructor. With no arguments it prints the
 * assembly info and each component's inputs and outputs. Otherwise the arguments are read as a
 * chain of steps: a word that names a component starts a new step, and each later "name=value"
 * word sets an input of that step. The steps are then solved in order, so a Generic input can take
 * the first output of an earlier step by naming that step's word.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace SelneRa.Example
{
    /// <summary>
    /// Does Grasshopper's part: loads the SelneRa assembly as a plug-in and lists what it brings,
    /// or builds the small definition that the arguments give, solves it in order and prints every
    /// output.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Interpolated strings and Convert.ToString use the current culture, so this keeps
            // numbers printed with '.' whatever the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelneRa.dll"));
            // Building each instance runs its constructor, which registers its parameters. These
            // instances serve only for listing and for name lookup; each step of a definition gets
            // its own fresh instance.
            var components = plugin.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(Create)
                .ToList();
            if (args.Length == 0)
            {
                // First throws if the assembly holds no GH_AssemblyInfo subclass. AuthorContact's
                // line breaks are joined with ", " so it fits on one line.
                var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
                Console.WriteLine($"{info.Name} {info.AssemblyVersion} ({info.Id})");
                Console.WriteLine($"Author: {info.AuthorName}, {info.AuthorContact.Replace("\n", ", ")}");
                foreach (var c in components)
                {
                    Console.WriteLine($"{c.GetType().Name}: {c.Name} ({c.NickName}), {c.Category} > {c.SubCategory}");
                    c.Inputs.ForEach(p => Console.WriteLine($"  in  {Describe(p)}"));
                    c.Outputs.ForEach(p => Console.WriteLine($"  out {Describe(p)}"));
                }
                return 0;
            }

            var definition = new List<(string Word, GH_Component Component, List<string> Settings)>();
            foreach (var arg in args)
            {
                // A setting attaches to the step added last, so "A x=1 B y=A" gives A the setting
                // x=1 and B the setting y=A.
                if (arg.Contains("="))
                {
                    if (definition.Count == 0) return Fail($"'{arg}' comes before any component.");
                    definition.Last().Settings.Add(arg);
                    continue;
                }
                // The type name is tried first, then Name, then NickName; the first component that
                // matches wins.
                var named = components.FirstOrDefault(c => c.GetType().Name == arg)
                    ?? components.FirstOrDefault(c => c.Name == arg)
                    ?? components.FirstOrDefault(c => c.NickName == arg);
                if (named == null) return Fail($"No component is called '{arg}'.");
                // A fresh instance means the same component can appear twice with separate inputs
                // and outputs. The word is kept both as the printed label and as the key that
                // later settings refer to.
                definition.Add((arg, Create(named.GetType()), new List<string>()));
            }

            for (int i = 0; i < definition.Count; i++)
            {
                var (word, component, settings) = definition[i];
                foreach (var setting in settings)
                {
                    // The split is at the first '=', so the value may itself contain '=':
                    // "Text=a=b" gives key "Text" and value "a=b".
                    string key = setting.Substring(0, setting.IndexOf('=')), value = setting.Substring(key.Length + 1);
                    var input = component.Inputs.FirstOrDefault(p => p.Name == key) ?? component.Inputs.FirstOrDefault(p => p.NickName == key);
                    if (input == null) return Fail($"{word} has no input '{key}'.");
                    // Only steps before this one are searched, so a step cannot refer forward.
                    // LastOrDefault makes a repeated word refer to its most recent step.
                    var source = definition.Take(i).Where(d => d.Word == value).Select(d => d.Component).LastOrDefault();
                    // Clearing first means that when the same input is set twice, the last setting
                    // wins.
                    input.Data.Clear();
                    // A Generic input that names an earlier step copies that step's first output.
                    // Any other value is parsed as a literal, and for list access "1;2;3" becomes
                    // three items. A Generic value that names no step falls through to Parse,
                    // which keeps it as text.
                    if (input.Kind == "Generic" && source != null)
                        input.Data.AddRange(source.Outputs[0].Data);
                    else
                        input.Data.AddRange((input.Access == GH_ParamAccess.list ? value.Split(';') : new[] { value })
                            .Select(text => Parse(input.Kind, text)));
                }

                // The step is solved once. An exception comes back as a message, so the run goes
                // on, and a later step that uses this step's output then gets whatever it left,
                // possibly nothing.
                component.ComputeData();
                Console.WriteLine($"== {word}");
                component.RuntimeMessages.ForEach(m => Console.WriteLine($"{m.Level}: {m.Text}"));
                foreach (var output in component.Outputs)
                {
                    Console.WriteLine($"{output.Name}:");
                    output.Data.ForEach(item => Print(item, "  "));
                }
            }
            return 0;
        }

        private static GH_Component Create(Type type) => (GH_Component)Activator.CreateInstance(type);

        /// <summary>
        /// Writes the message to standard error and gives exit code 1.
        /// </summary>
        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }

        /// <summary>
        /// Defaults are joined with "; ", close to the ';' that list settings are split on.
        /// </summary>
        private static string Describe(GH_Param p) =>
            $"{p.Name} ({p.NickName}): {p.Kind} {p.Access}" + (p.Defaults.Count > 0 ? $" = {string.Join("; ", p.Defaults.Select(Text))}" : "");

        /// <summary>
        /// Splits on commas and parses with the invariant culture, so "0,10" gives [0, 10]. Callers
        /// index the array directly, so too few values throw.
        /// </summary>
        private static double[] Numbers(string text) => text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Reads a value by the input's kind: text as it is, integer, number and angle, boolean,
        /// interval "a,b", plane "x,y,z,nx,ny,nz" and text entity "x,y,text".
        /// </summary>
        private static object Parse(string kind, string text)
        {
            // Parse errors are not caught in Main, so a malformed literal ends the run with an
            // exception. Kinds with no case, such as Text and Generic, keep the raw string.
            switch (kind)
            {
                case "Integer":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Number":
                case "Angle":
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean":
                    return bool.Parse(text);
                case "Interval":
                    var ends = Numbers(text);
                    return new Interval(ends[0], ends[1]);
                case "Plane":
                    var n = Numbers(text);
                    // For example, "0,0,0,0,0,1" gives a plane at the world origin with its normal
                    // along Z.
                    return Plane.CreateFromNormal(new Point3d(n[0], n[1], n[2]), new Vector3d(n[3], n[4], n[5]));
                case "Geometry":
                    // The text is split into at most three parts, so the text may itself hold
                    // commas: "1,2,a,b" gives x=1, y=2 and text "a,b". Z is always 0, and the
                    // plane keeps WorldXY's orientation.
                    var parts = text.Split(new[] { ',' }, 3);
                    var plane = Plane.WorldXY;
                    plane.Origin = new Point3d(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture), 0);
                    return new TextEntity { Plane = plane, PlainText = parts[2] };
                default:
                    return text;
            }
        }

        private static string Text(object item)
        {
            // bool.ToString gives "True" and "False", so this prints lowercase instead.
            if (item is bool b) return b ? "true" : "false";
            // A dictionary prints as "key: value" pairs, with each value formatted by this same
            // method, so nested dictionaries print inline.
            if (item is IDictionary dictionary)
                return string.Join(", ", dictionary.Keys.Cast<object>().Select(k => $"{k}: {Text(dictionary[k])}"));
            return Convert.ToString(item, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A tree prints as its {path} lines with their items; anything else as its text.
        /// </summary>
        private static void Print(object item, string indent)
        {
            // Each path is printed on its own line, and that branch's items follow two spaces
            // deeper. A tree nested in a branch recurses in the same way.
            if (item is IGH_Structure tree)
            {
                foreach (var path in tree.Paths)
                {
                    Console.WriteLine(indent + path);
                    foreach (var leaf in tree.Branch(path)) Print(leaf, indent + "  ");
                }
                return;
            }
            // Trailing line breaks are trimmed, and every inner line gets the same indent, so
            // multi-line text stays under its parent.
            Console.WriteLine(indent + Text(item).TrimEnd('\n', '\r').Replace("\n", "\n" + indent));
        }
    }
}
