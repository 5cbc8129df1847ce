/*
 * Tests the desktop helpers: the paging options and page selector, colour parsing, right-aligning
 * a tool-strip host, and binding data rows to a list view. Each test builds its object on its own
 * and checks its state after every property change. Later assertions depend on the changes made
 * before them, such as the running count of change callbacks, so the order of steps inside a test
 * matters.
 */
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OBDAVIO.Desk.Code.Controls;
using OBDAVIO.Desk.Code.Utils;
using OBDAVIO.Desk.Data;
using OBDAVIO.Desk.UI.Controls;
using OBDAVIO.Desk.UI.Controls.ToolStripHost;
using Xunit;

namespace OBDAVIO.Tests
{
    public class DeskTests
    {
        [Fact]
        public void PagingStartsOnTheFirstPageAndNotifiesChanges()
        {
            // Counts calls to the change callback. Starting at zero shows that the constructor
            // itself never fires it.
            int changed = 0;
            // 45 rows at 10 per page gives five pages: four full pages and a last page of 5 rows.
            ListViewPagingOptions options = new ListViewPagingOptions(45, 10, () => changed++, null);
            Assert.Equal(0, options.PageId);
            Assert.False(options.HasSkip);
            Assert.Equal(0, options.RowId);
            Assert.Equal(5, options.TotalPages);
            Assert.Equal(0, changed);

            // Pages are zero-based, so page 2 starts at row 2 × 10 = 20, and the callback fires
            // once.
            options.PageId = 2;
            Assert.Equal(1, changed);
            Assert.Equal(20, options.RowId);

            // The value -1 can't be a page count, so any other value proves the callback ran.
            int pages = -1;
            options.OnRowsPerPageChanged = p => pages = p;
            // The test expects zero rows per page to reset to the first page and to report a
            // single page.
            options.RowsPerPage = 0;
            Assert.Equal(0, options.PageId);
            Assert.Equal(1, pages);
        }

        [Fact]
        public void ConvertToColorReadsHexAndDecimal()
        {
            // The hex form is read in red, green, blue order.
            Assert.Equal(Color.FromArgb(255, 128, 0), DrawingUtils.ConvertToColor("#FF8000"));
            // The decimal form puts its low byte in red, so 255 gives pure red.
            Assert.Equal(Color.FromArgb(255, 0, 0), DrawingUtils.ConvertToColor("255"));
            // 0xFF8000 as a decimal string gives red 0x00, green 0x80 and blue 0xFF. This is the
            // byte order reversed from the hex form above.
            Assert.Equal(Color.FromArgb(0, 128, 255), DrawingUtils.ConvertToColor((0xFF8000).ToString()));
        }

        [Fact]
        public void RightAlignmentAddsOneSpringSpacer()
        {
            using (StatusStrip strip = new StatusStrip())
            {
                OBDAVIOToolStripControlHost<ComboBox> host = new OBDAVIOToolStripControlHost<ComboBox>(new ComboBox(), "host");
                strip.Items.Add(new ToolStripStatusLabel("altro"));
                strip.Items.Add(host);
                // Lays out the strip before the alignment changes, so the host is already placed
                // among the strip's items.
                strip.PerformLayout();

                host.Alignment = ToolStripItemAlignment.Right;
                // Setting Right a second time must not add another spacer, or Single below would
                // throw.
                host.Alignment = ToolStripItemAlignment.Right;
                ToolStripStatusLabel spacer = strip.Items.OfType<ToolStripStatusLabel>().Single(l => l.Spring);
                // The spring spacer sits just before the host, so it pushes the host to the right
                // edge.
                Assert.Equal(strip.Items.IndexOf(host) - 1, strip.Items.IndexOf(spacer));
                Assert.Equal(ToolStripItemAlignment.Right, host.Alignment);

                host.Alignment = ToolStripItemAlignment.Left;
                // Going back to Left removes the spacer and leaves only the label and the host.
                Assert.Equal(2, strip.Items.Count);
            }
        }

        [Fact]
        public void ListBindTagsRowsAndFlagsWrongBindings()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Code", typeof(string));
            dt.Columns.Add("Parent", typeof(int));
            dt.Rows.Add(7, "A", 70);
            // A null Code checks that a null cell shows as empty text.
            dt.Rows.Add(8, null, 80);
            ListViewColumnBinder code = new ListViewColumnBinder("Code", "Codice");
            // This binder names a column the table lacks.
            ListViewColumnBinder wrong = new ListViewColumnBinder("Nessuna", "Manca");

            using (OBDAVIOListView lv = new OBDAVIOListView { CheckBoxes = true })
            {
                lv.ListBind(dt.Rows.Cast<DataRow>(), "Id", "Parent", new[] { code, wrong });

                // With CheckBoxes on, the key column comes first, under its own name, followed by
                // each binder's caption.
                Assert.Equal(new[] { "Id", "Codice", "Manca" }, lv.Columns.Cast<ColumnHeader>().Select(c => c.Text));
                // A missing column gives an empty cell instead of throwing, and it marks its
                // binder as wrong.
                Assert.Equal(new[] { "7", "A", "" }, lv.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal("", lv.Items[1].SubItems[1].Text);
                // The Tag carries both key values of the row: Id from "Id" and Id2 from "Parent".
                RowItemContext tag = (RowItemContext)lv.Items[1].Tag;
                Assert.Equal(8, tag.Id);
                Assert.Equal(80, tag.Id2);
                Assert.False(code.WrongBinding);
                Assert.True(wrong.WrongBinding);

                lv.Items.Clear();
                lv.CheckBoxes = false;
                // Without checkboxes the first column shows the Code value, and a null second key
                // name leaves Id2 null.
                lv.ListBind(dt.Rows.Cast<DataRow>(), "Id", null, new[] { code });
                Assert.Equal("A", lv.Items[0].Text);
                Assert.Null(((RowItemContext)lv.Items[0].Tag).Id2);
            }
        }

        [Fact]
        public void PickingAPageMovesTheRowId()
        {
            int changed = 0;
            // 25 rows at 10 per page gives three pages, listed as 1, 2 and 3.
            OBDAVIOToolStripPagingSelector selector = new OBDAVIOToolStripPagingSelector(25, 10, () => changed++);
            Assert.Equal(new object[] { 1, 2, 3 }, selector.Control.Items.Cast<object>());
            Assert.False(selector.HasSkip);

            // Index 2 is the third page, so RowId is 2 × 10 = 20 and HasSkip turns true.
            selector.Control.SelectedIndex = 2;
            Assert.Equal(1, changed);
            Assert.True(selector.HasSkip);
            Assert.Equal(20, selector.RowId);
            Assert.Equal(10, selector.RowsPerPage);

            // Refresh must not fire the change callback again.
            selector.Refresh();
            Assert.Equal(1, changed);
        }
    }
}
