using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GarroRa;
using NY.Common.Bus;
using NY.Common.Logging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main window's menu, as the start composes it (Program.Compose against the API stand-in).
    /// </summary>
    [Collection("GarroRa local data")]
    public class MainMenuTests : StartTestsBase
    {
        [Fact]
        public void EveryMenuItemsCommandHasARegisteredHandler()
        {
            var bus = Program.Compose(Program.SignIn(_url, 1), _url, _url, new LogFactory(Path.Combine(Path.GetTempPath(), "MainMenuTests.log")), out var mainForm);
            // the bus's table of command types it has a handler for
            var handled = (IDictionary)typeof(Bus).GetField("_commandHandlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bus);

            var commands = Items(mainForm.MainMenuStrip.Items).Where(m => m.DropDownItems.Count == 0).Select(m => (Type)m.Tag).ToList();

            Assert.Equal(53, commands.Distinct().Count());
            Assert.All(commands, m => Assert.True(handled.Contains(m), m.FullName));
            mainForm.Dispose();
        }

        static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items) =>
            items.OfType<ToolStripMenuItem>().SelectMany(m => new[] { m }.Concat(Items(m.DropDownItems)));
    }
}
