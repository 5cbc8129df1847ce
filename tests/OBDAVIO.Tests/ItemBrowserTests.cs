/*
 * Tests the item browser form and the Item entity against a service backed by a temporary XML data
 * file. The constructor writes 13 items, plus two attachments of item 2, and points the shared
 * CMDWSXService.Instance at that file. xUnit builds a new instance for each test, so every test
 * starts from the same data, and Dispose deletes the file. The tests cover paging, filtering,
 * export of checked rows, the item tree, and saving, loading and deleting items.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OBDAVIO.Data.WS;
using OBDAVIO.Desk.Data;
using OBDAVIO.Desk.UI.Forms;
using Xunit;

namespace OBDAVIO.Tests
{
    public class ItemBrowserTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file at once; each test instance gets its own file.
        /// </summary>
        private readonly string dataFile = Path.GetTempFileName();

        public ItemBrowserTests()
        {
            DataSet ds = new DataSet("OBDAVIO");
            DataTable item = ds.Tables.Add("Item");
            item.Columns.Add("Id", typeof(int));
            item.Columns.Add("Code", typeof(string));
            item.Columns.Add("Description", typeof(string));
            item.Columns.Add("State", typeof(string));
            DataTable attachment = ds.Tables.Add("Attachment");
            attachment.Columns.Add("Id", typeof(int));
            attachment.Columns.Add("ItemId", typeof(int));
            attachment.Columns.Add("FileName", typeof(string));
            // This relation links attachments to their item, and it feeds the child nodes of the
            // tree.
            ds.Relations.Add(item.Columns["Id"], attachment.Columns["ItemId"]);
            // Even items are "Pari" and odd ones "Dispari"; items 1–6 are "Attivo" and items 7–13
            // "Sospeso".
            for (int i = 1; i <= 13; i++)
                item.Rows.Add(i, "C" + i, i % 2 == 0 ? "Pari" : "Dispari", i < 7 ? "Attivo" : "Sospeso");
            attachment.Rows.Add(1, 2, "due.pdf");
            attachment.Rows.Add(2, 2, "due.dwg");
            // The schema is written with the data, so the column types survive when the service
            // reads the file back.
            ds.WriteXml(dataFile, XmlWriteMode.WriteSchema);
            // Replaces the static service for every test, which is why the tests can't run in
            // parallel.
            CMDWSXService.Instance = new CMDWSXService(dataFile);
        }

        public void Dispose()
        {
            File.Delete(dataFile);
        }

        private static int[] ids(FormItemBrowser form)
        {
            // Reads the row Id from each item's Tag, in list order.
            return form.ListResult.Items.Cast<ListViewItem>().Select(l => (int)((RowItemContext)l.Tag).Id).ToArray();
        }

        [Fact]
        public void PagesListTenRowsThenTheRest()
        {
            using (FormItemBrowser form = new FormItemBrowser())
            {
                // The first page holds ten rows.
                Assert.Equal(Enumerable.Range(1, 10), ids(form));
                // Index 1 is the second page, which holds the remaining three rows.
                form.PagingSelector.Control.SelectedIndex = 1;
                Assert.Equal(new[] { 11, 12, 13 }, ids(form));
            }
        }

        [Fact]
        public void NewSearchOnALaterPageListsTheMatchesFromTheirOnlyPage()
        {
            using (FormItemBrowser form = new FormItemBrowser())
            {
                form.PagingSelector.Control.SelectedIndex = 1;
                form.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripTextBox>()).Single().Text = "c1";
                // "c1" matches C1 and C10–C13, five rows that fit on one page. So the new search
                // shows them even though page 2 was selected, and the selector lists a single
                // page.
                form.Search(false);

                Assert.Equal(new[] { 1, 10, 11, 12, 13 }, ids(form));
                Assert.Equal(1, form.PagingSelector.Control.Items.Count);
                ToolStripItemCollection status = form.Controls.OfType<StatusStrip>().Single().Items;
                Assert.Equal(2, status.Count);
                Assert.Same(form.PagingSelector, status[1]);
                // The status strip holds a spring label followed by the selector, so the selector
                // is right-aligned.
                Assert.True(((ToolStripStatusLabel)status[0]).Spring);
            }
        }

        [Fact]
        public void FilterNarrowsTheList()
        {
            using (FormItemBrowser form = new FormItemBrowser())
            {
                ToolStripTextBox filter = form.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripTextBox>()).Single();
                // Lowercase "dispari" matches "Dispari", so the filter ignores case.
                filter.Text = "dispari";
                form.Search(false);
                Assert.Equal(new[] { 1, 3, 5, 7, 9, 11, 13 }, ids(form));

                filter.Text = "c1";
                form.Search(true);
                // The test expects Search(true) to keep the seven rows of the previous filter.
                // Search(false) applies "c1" to all items.
                Assert.Equal(7, ids(form).Length);
                form.Search(false);
                Assert.Equal(new[] { 1, 10, 11, 12, 13 }, ids(form));
            }
        }

        [Fact]
        public void ExportsCheckedRowsAndPrintsThemThroughExcel()
        {
            using (FormItemBrowser form = new FormItemBrowser())
            {
                form.ListResult.Items[1].Checked = true;
                // Rows 1 and 6 on the first page are items 2 and 7.
                form.ListResult.Items[6].Checked = true;

                DataTable dt = form.ExportListResultToDataSet(true);
                // Only checked rows are exported, and only the Code, Description and State
                // columns.
                Assert.Equal(new[] { "C2 Pari Attivo", "C7 Dispari Sospeso" }, dt.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));

                TextWriter stdout = Console.Out;
                StringWriter written = new StringWriter();
                Console.SetOut(written);
                // The test expects this export to write tab-separated text to standard output. The
                // finally block restores the console even if the export throws.
                try { form.ExportDataSetToExcel(null, true); }
                finally { Console.SetOut(stdout); }
                // Removing "\r" makes the check independent of the line endings.
                Assert.Equal("Code\tDescription\tState\nC2\tPari\tAttivo\nC7\tDispari\tSospeso\n", written.ToString().Replace("\r", ""));
            }
        }

        [Fact]
        public void TreeHoldsItemsWithTheirAttachments()
        {
            using (FormItemBrowser form = new FormItemBrowser())
            {
                Assert.Equal(13, form.TreeResult.Nodes.Count);
                // A node's text joins Id, Code, Description and State with " - ".
                Assert.Equal("2 - C2 - Pari - Attivo", form.TreeResult.Nodes[1].Text);
                // Child nodes show Id, ItemId and FileName for each attachment.
                Assert.Equal(new[] { "1 - 2 - due.pdf", "2 - 2 - due.dwg" }, form.TreeResult.Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text));
            }
        }

        [Fact]
        public void SavedItemGetsANewIdAndLoadsBack()
        {
            Item item = new Item { Code = "N1", Description = "Nuovo", State = "Attivo" };
            Assert.True(item.Save());
            // A new item gets the next key after the 13 stored ones.
            Assert.Equal(14, item.Id);

            // A fresh service over the same file shows that the saved item can be read back.
            CMDWSXService.Instance = new CMDWSXService(dataFile);
            Item loaded = new Item();
            Assert.True(loaded.Load(14));
            Assert.Equal("Nuovo", loaded.Description);

            loaded.State = "Sospeso";
            Assert.True(loaded.Save());
            Assert.True(loaded.Delete());
            // After the delete, loading item 14 fails.
            Assert.False(new Item().Load(14));
        }

        [Fact]
        public void UnknownIdFailsToLoadAndDelete()
        {
            Item item = new Item();
            Assert.False(item.Load(99));
            Assert.Contains("99", item.LastError);
            // A failed load leaves the fields unset.
            Assert.Null(item.Code);

            item = new Item { Id = 99 };
            Assert.False(item.Delete());
            Assert.StartsWith("ERRORE: ", item.LastError);

            item.Code = "X";
            // Saving with an Id that isn't stored fails; it doesn't add a new item.
            Assert.False(item.Save());
            Assert.StartsWith("ERRORE: ", item.LastError);
        }
    }
}
