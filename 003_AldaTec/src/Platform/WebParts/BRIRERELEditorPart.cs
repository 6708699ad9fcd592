/*
 * Base class for editor parts that lays out derived controls as rows of a single full-width table
 * styled with SharePoint tool pane classes. CreateChildControls creates and adds that table.
 * Derived classes call base.CreateChildControls before AddControlGroup or AddSeparator, which
 * append rows in call order. The Load handler forces child creation so the table and its controls
 * exist before postback events, and the static factories give inputs the shared CSS class and
 * script handlers.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;


namespace AldaTec.Platform.WebParts {
    #region BRIRERELEditorPart

    /// <summary>
    /// This class simplifies rendering of native SharePoint panels in Editor parts.
    /// Typically there is no need to use any additional html markup.
    /// </summary>
    /// <example>
    /// public MyEditorProperty : BRIRERELEditorPart {
    /// 
    /// TextBox textBox;
    /// 
    /// protected override CreateChildControls() {
    ///    base.CreateChildControls();
    /// 
    ///    textBox = CreateTextBox();
    ///    AddControlGroup("Group 1", textBox);
    /// 
    ///    AddSeparator();
    /// 
    ///    DropDownList list1 = CreateDropDownList();
    ///    list1.Items.Add(new ListItem("value1", "Item 1"));
    ///    list1.Items.Add(new ListItem("value2", "Item 2"));
    ///    AddControlGroup("Group 2", list1);
    /// }
    /// </example>
    public abstract class BRIRERELEditorPart : EditorPart {

        protected BRIRERELEditorPart() : base() { }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            // Subscribing in OnInit makes the handler run during this part's Load, before control
            // events are raised.
            Load += new EventHandler(BRIRERELEditorPart_Load);
        }

        /// <summary>
        /// Null until CreateChildControls runs. AddControlGroup and AddSeparator dereference it, so
        /// calling them earlier throws.
        /// </summary>
        private Table panel;

        protected override void CreateChildControls() {
            base.CreateChildControls();
            panel = new Table();
            panel.CssClass = "ms-ToolPartSpacing";
            panel.CellPadding = 0;
            panel.CellSpacing = 0;
            panel.Attributes.Add("width", "100%");
            panel.Style["border-collapse"] = "collapse";
            Controls.Add(panel);
        }

        private void BRIRERELEditorPart_Load(object sender, EventArgs e) {
            // Ensures that CreateChildControls() is called before events.
            // Use CreateChildControls() to create your controls.
            EnsureChildControls();
        }

        /// <summary>
        /// Each group becomes one row holding a header div and a body div wrapped around the given
        /// control. The header text is inserted into the markup as given.
        /// </summary>
        protected void AddControlGroup(string header, WebControl controlGroup) {
            TableRow controlGroupRow = new TableRow();

            TableCell controlGroupCell = new TableCell();
            controlGroupCell.Controls.Add(new LiteralControl(
                string.Format("<div class=\"UserSectionHead\">{0}</div>", header)));
            controlGroupCell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\">"));
            controlGroupCell.Controls.Add(controlGroup);
            controlGroupCell.Controls.Add(new LiteralControl("</div></div>"));
            controlGroupRow.Cells.Add(controlGroupCell);

            panel.Rows.Add(controlGroupRow);
        }

        /// <summary>
        /// Adds a full-width dotted-line row between groups, at the point in the call order where
        /// it is called.
        /// </summary>
        protected void AddSeparator() {
            TableRow separatorRow = new TableRow();

            TableCell separatorCell = new TableCell();
            separatorCell.Controls.Add(new LiteralControl(
                "<div style=\"width:100%\" class=\"UserDottedLine\"></div>"));
            separatorRow.Cells.Add(separatorCell);

            panel.Rows.Add(separatorRow);
        }

        protected static TextBox CreateTextBox() {
            // The default width is 176 pixels, since Unit built from an int is a pixel unit.
            return CreateTextBox(new Unit(176));
        }

        protected static TextBox CreateTextBox(Unit unit) {
            TextBox textBox = new TextBox();
            textBox.CssClass = "UserInput";
            textBox.Width = unit;
            // Both focus and click call the page script MSOPGrid_HidePrevBuilder; the list box
            // factory below adds no such handlers.
            textBox.Attributes.Add("onfocusin", "MSOPGrid_HidePrevBuilder()");
            textBox.Attributes.Add("onclick", "MSOPGrid_HidePrevBuilder()");

            return textBox;
        }

        protected static DropDownList CreateDropDownList() {
            DropDownList list = new DropDownList();
            list.CssClass = "UserInput";
            list.Attributes.Add("onfocusin", "MSOPGrid_HidePrevBuilder()");
            list.Attributes.Add("onclick", "MSOPGrid_HidePrevBuilder()");

            return list;
        }

        protected static ListBox CreateListBox() {
            ListBox list = new ListBox();
            list.CssClass = "UserInput";

            return list;
        }

        /// <summary>
        /// ControlGroupTable's constructor is internal, so derived parts in other assemblies get
        /// instances only through this factory.
        /// </summary>
        protected static ControlGroupTable CreateControlGroupTable() {
            ControlGroupTable table = new ControlGroupTable();
            table.CellPadding = 1;
            table.CellSpacing = 0;
            table.Attributes.Add("width", "100%");
            return table;
        }

        protected class ControlGroupTable : Table {
            internal ControlGroupTable() : base() {
            }

            /// <summary>
            /// Wraps the control in a single-cell row appended at the bottom, so several controls
            /// can be stacked within one group.
            /// </summary>
            public void AddControlRow(WebControl control) {
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.Controls.Add(control);
                row.Cells.Add(cell);
                Rows.Add(row);
            }

            /// <summary>
            /// Adds a row holding a blank image of the given height in pixels, used as vertical
            /// spacing between stacked controls.
            /// </summary>
            public void AddSpacerRow(int height) {
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.Controls.Add(
                    new LiteralControl(string.Format(
                        "<img src=\"/_layouts/images/blank.gif\" height=\"{0}\"/>", height)));
                row.Cells.Add(cell);
                Rows.Add(row);
            }
        }
    }

    #endregion
}
