using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;

namespace SWFastenersAddin
{
    /// <summary>The task pane: the catalog's parts, searched, filtered and grouped, to open or drag
    /// into the active assembly.</summary>
    public class LibraryPanel : UserControl
    {
        private readonly Catalog catalog;
        private readonly bool nl = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "nl";
        internal readonly TextBox search = new TextBox { Width = 230 };
        internal readonly ComboBox family, size, material, group;
        internal readonly CheckBox onlyAvailable = new CheckBox { Text = "Only available", AutoSize = true };
        internal readonly ListView list = new ListView
        {
            Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false
        };
        internal readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 20 };

        public LibraryPanel(ISldWorks app, string dllDir)
        {
            // A catalog that cannot be loaded throws up to ConnectToSW, which reports it.
            catalog = Catalog.Load(Path.Combine(dllDir, "catalog.json"), dllDir);
            var parts = catalog.Parts;
            family = Choice("All families", parts.GroupBy(p => p.Category)
                .Select(g => Pair(g.Key, nl ? g.First().FamilyNl : g.First().Family)));
            size = Choice("All sizes", parts.OrderBy(p => p.SizeNumber).ThenBy(p => p.Size)
                .Select(p => Pair(p.Size, p.Size)).Distinct());
            material = Choice("All materials", parts.Select(p => p.Material).Distinct()
                .OrderBy(m => m).Select(m => Pair(m, m)));
            group = Choice("No grouping", new[] { Pair("size", "Group by size"),
                Pair("material", "Group by material") });
            search.TextChanged += (s, e) => Fill();
            onlyAvailable.CheckedChanged += (s, e) => Fill();

            list.Columns.Add("Name", 130);
            list.Columns.Add("Description", 160);
            list.Columns.Add("Material", 80);
            list.DoubleClick += (s, e) =>
            {
                if (list.SelectedItems.Count > 0)
                    status.Text = Inserter.Open(app, (PartInfo)list.SelectedItems[0].Tag);
            };
            list.ItemDrag += (s, e) =>
            {
                // The part is loaded first, so SolidWorks has it in memory when the file is dropped.
                var p = (PartInfo)((ListViewItem)e.Item).Tag;
                Inserter.EnsureLoaded(app, p.FullPath);
                DoDragDrop(new DataObject(DataFormats.FileDrop, new[] { p.FullPath }), DragDropEffects.Copy);
            };

            var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] { search, family, size, material, group, onlyAvailable });
            Controls.Add(list);
            Controls.Add(status);
            Controls.Add(top);
            Fill();
        }

        private static KeyValuePair<string, string> Pair(string key, string text)
        {
            return new KeyValuePair<string, string>(key, text);
        }

        /// <summary>A drop-down list of (key, text) pairs whose first entry, with an empty key,
        /// means all.</summary>
        private ComboBox Choice(string all, IEnumerable<KeyValuePair<string, string>> items)
        {
            var c = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", Width = 112 };
            c.Items.Add(Pair("", all));
            foreach (var i in items) c.Items.Add(i);
            c.SelectedIndex = 0;
            c.SelectedIndexChanged += (s, e) => Fill();
            return c;
        }

        private static string Key(ComboBox c)
        {
            return ((KeyValuePair<string, string>)c.SelectedItem).Key;
        }

        private void Fill()
        {
            string by = Key(group);
            var parts = catalog.Filter(search.Text, Key(family), Key(size), Key(material),
                onlyAvailable.Checked).ToList();
            list.BeginUpdate();
            list.Items.Clear();
            list.Groups.Clear();
            // OrderBy is stable, so parts of one size keep their catalog order.
            foreach (var p in by == "size" ? parts.OrderBy(p => p.SizeNumber) : (IEnumerable<PartInfo>)parts)
            {
                var item = new ListViewItem(new[] { p.Display(nl), p.Desc(nl), p.Material }) { Tag = p };
                if (!p.Available) item.ForeColor = Color.Gray;
                string key = by == "size" ? p.Size : by == "material" ? p.Material : null;
                if (key != null) item.Group = list.Groups[key] ?? list.Groups.Add(key, key);
                list.Items.Add(item);
            }
            list.EndUpdate();
            status.Text = catalog.Release + ": " + parts.Count + " parts";
        }
    }
}
