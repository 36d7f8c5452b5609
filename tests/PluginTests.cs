/*
 * Checks the plugin's name and version, and that its assembly holds ten concrete components with
 * unique GUIDs.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace SelneRa.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginReportsItsVersionAndBringsTenDistinctComponents()
        {
            var info = new SelneRaInfo();
            // Every non-abstract GH_Component type is created through its parameterless
            // constructor, so a component without one would make this test throw.
            var components = info.GetType().Assembly.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .ToList();

            Assert.Equal("SelneRa", info.Name);
            Assert.Equal("1.0.0.0", info.AssemblyVersion);
            Assert.Equal(10, components.Count);
            Assert.Equal(10, components.Select(c => c.ComponentGuid).Distinct().Count());
        }
    }
}
