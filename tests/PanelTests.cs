using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SolidWorks;
using SWFastenersAddin;
using Xunit;

namespace Tests
{
    public class PanelTests
    {
        readonly SolidWorksWindow sw = new SolidWorksWindow();
        readonly string dir = Library.Make("Fasteners", Library.Bolt12, Library.Bolt8);

        static void Raise(Control c, string method, object args)
        {
            c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new[] { args });
        }

        static string Listed(LibraryPanel p)
        {
            return string.Join(" ", p.list.Items.Cast<ListViewItem>().Select(i => ((PartInfo)i.Tag).Id));
        }

        [Fact]
        public void SearchAndFilters_NarrowTheList()
        {
            var p = new LibraryPanel(sw, dir);
            Assert.Equal("2026.1: 4 parts", p.status.Text);
            p.search.Text = "M8 x 30";
            Assert.Equal("b8x30", Listed(p));
            p.search.Text = "";
            Assert.Equal("Hex nuts", p.family.GetItemText(p.family.Items[2]));
            p.family.SelectedIndex = 2;
            Assert.Equal("n8", Listed(p));
            p.family.SelectedIndex = 0;
            p.size.SelectedIndex = 2;
            Assert.Equal("b12x40 w12", Listed(p));
            p.size.SelectedIndex = 0;
            p.material.SelectedIndex = 1;
            Assert.Equal("b12x40 w12", Listed(p));
            p.material.SelectedIndex = 0;
            p.onlyAvailable.Checked = true;
            Assert.Equal("b12x40 b8x30", Listed(p));
        }

        [Fact]
        public void Grouping_OrdersSizesByNumber_OrGroupsByMaterial()
        {
            var p = new LibraryPanel(sw, dir);
            p.group.SelectedIndex = 1;
            Assert.Equal(new[] { "M8", "M12" }, p.list.Groups.Cast<ListViewGroup>().Select(g => g.Header));
            Assert.Equal("b8x30 n8 b12x40 w12", Listed(p));
            p.group.SelectedIndex = 2;
            Assert.Equal(new[] { "A2", "Steel 8.8", "Steel 8" }, p.list.Groups.Cast<ListViewGroup>().Select(g => g.Header));
        }

        [Fact]
        public void DutchCulture_ShowsDutchNames()
        {
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL");
            try
            {
                var p = new LibraryPanel(sw, dir);
                Assert.Equal(new[] { "Zeskantbout M12x40", "Zeskantbout, volledig draad" },
                    new[] { p.list.Items[0].Text, p.list.Items[0].SubItems[1].Text });
                Assert.Equal("Zeskantbouten", p.family.GetItemText(p.family.Items[1]));
            }
            finally { Thread.CurrentThread.CurrentUICulture = ui; }
        }

        [Fact]
        public void DoubleClick_ShowsWhatOpenReports()
        {
            var p = new LibraryPanel(sw, dir);
            _ = p.Handle; // the list keeps a selection once it has a window, as ConnectToSW gives it
            p.list.Items[1].Selected = true;
            Raise(p.list, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal("Opened ISO 4017 M8x30.SLDPRT", p.status.Text);
            Assert.Equal("ISO 4017 M8x30.SLDPRT", sw.Active.Title);
            p.list.Items[2].Selected = true;
            Raise(p.list, "OnDoubleClick", EventArgs.Empty);
            Assert.Equal("SolidWorks could not open the part (error 2).", p.status.Text);
        }

        [Fact]
        public void Drag_LoadsThePartFirst_AndKeepsTheAssemblyActive()
        {
            var p = new LibraryPanel(sw, dir);
            Raise(p.list, "OnItemDrag", new ItemDragEventArgs(MouseButtons.Left, p.list.Items[0]));
            Assert.NotNull(sw.GetOpenDocumentByName(Path.Combine(dir, "Fasteners", Library.Bolt12)));
            Assert.Equal("Assem1", sw.Active.Title);
        }
    }
}
