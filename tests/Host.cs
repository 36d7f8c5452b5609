/*
 * Drives a component the way the tests need it: inputs are filled by parameter name, one solve
 * runs, and helpers read back output data and runtime message text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace SelneRa.Tests
{
    /// <summary>
    /// Grasshopper's part, as the example plays it: set inputs by name, solve once, read outputs.
    /// </summary>
    internal static class Host
    {
        public static T Solve<T>(params (string Input, object Value)[] inputs) where T : GH_Component, new()
        {
            var component = new T();
            foreach (var (name, value) in inputs)
            {
                // Single throws unless exactly one input has this name; inputs the test does not
                // list are left untouched.
                var data = component.Inputs.Single(p => p.Name == name).Data;
                data.Clear();
                // A string is IEnumerable too, so it is added whole rather than split into chars;
                // arrays and lists become one item per element.
                if (value is IEnumerable items && !(value is string)) data.AddRange(items.Cast<object>());
                else data.Add(value);
            }
            component.ComputeData();
            return component;
        }

        /// <summary>
        /// Throws unless the output holds exactly one item.
        /// </summary>
        public static TOut Output<TOut>(this GH_Component component, int index) => (TOut)component.Outputs[index].Data.Single();

        public static List<object> Outputs(this GH_Component component, int index) => component.Outputs[index].Data;

        /// <summary>
        /// Joins message texts with newlines; with no messages the result is an empty string, which
        /// tests compare against.
        /// </summary>
        public static string Errors(this GH_Component component) =>
            string.Join("\n", component.RuntimeMessages.Select(m => m.Text));
    }
}
