using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using SolidWorks;
using SWFastenersAddin;
using Xunit;

namespace Tests
{
    public class AddinTests
    {
        const string Guid = "{6A3F2C1E-8B4D-4E2A-9C57-2D1F0B7A5E91}";

        [Fact]
        public void Register_WritesTheKeys_AndUnregisterRemovesThem()
        {
            AddinMain.RegisterFunction(typeof(AddinMain));
            using (RegistryKey lm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SolidWorks\Addins\" + Guid))
            {
                Assert.Equal(1, lm.GetValue(null));
                Assert.Equal("Boltr", lm.GetValue("Title"));
            }
            using (RegistryKey cu = Registry.CurrentUser.OpenSubKey(@"Software\SolidWorks\AddInsStartup\" + Guid))
                Assert.Equal(1, cu.GetValue(null));
            AddinMain.UnregisterFunction(typeof(AddinMain));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SolidWorks\Addins\" + Guid));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\SolidWorks\AddInsStartup\" + Guid));
        }

        [Fact]
        public void Connect_HostsThePanelWithIcons_AndDisconnectDeletesTheView()
        {
            string icons = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "SWFasteners", "icons");
            if (Directory.Exists(icons)) Directory.Delete(icons, true);
            var sw = new SolidWorksWindow();
            var addin = new AddinMain();
            Assert.True(addin.ConnectToSW(sw, 1));
            Assert.Same(addin, sw.Callback);
            Assert.Equal(6, Directory.GetFiles(icons, "*.png").Length);
            using (var png = Image.FromFile(Path.Combine(icons, "tab64.png")))
                Assert.Equal(64, png.Width);
            var panel = Assert.IsType<LibraryPanel>(sw.TaskPane.TabPages[0].Controls[0]);
            Assert.Equal(4, panel.list.Items.Count);
            Assert.True(addin.DisconnectFromSW());
            Assert.Empty(sw.TaskPane.TabPages);
            Assert.True(panel.IsDisposed);
        }

        [Fact]
        public void Connect_ToSomethingElse_ReturnsFalse_AndWritesTheErrorFile()
        {
            string error = Path.Combine(Path.GetTempPath(), "SWFastenersAddin-error.txt");
            File.Delete(error);
            Assert.False(new AddinMain().ConnectToSW(new object(), 1));
            Assert.Contains("InvalidCastException", File.ReadAllText(error));
        }
    }
}
