/*
 * A Windows Forms window for browsing a database folder of a chosen type and extracting selected
 * files from it into an output folder. The Update button, enabled only while the database folder
 * exists, builds a StalkerDB into the shared _db field and refills the list from its GetFiles. The
 * Extract button needs an existing output folder and at least one selected entry, and hands each
 * selected name with _db to FileExtractor.Extract. A null _db means there is no usable database:
 * the list stays empty and extraction does nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Stalker_Mod_Manager {
    class MainForm : Form
    {
        private StalkerDB _db;
        private string _dbPath;
        private TableLayoutPanel _bottomPanel;
        private TableLayoutPanel _controlsPanel;
        private Label _databaseLabel;
        private System.Windows.Forms.TextBox _databasePath;
        private System.Windows.Forms.Button _extractButton;
        private ListBox _fileView;
        private System.Windows.Forms.TextBox _filter;
        private Label _filterLabel;
        private TableLayoutPanel _filterPanel;
        private ComboBox _dbTypeDropdown;
        private Label _outputLabel;
        private System.Windows.Forms.TextBox _outputPath;
        private TableLayoutPanel _parameterPanel;
        private System.Windows.Forms.Button _updateButton;

        public MainForm()
        {
            _db = null;
            _dbPath = null;
            InitializeComponent();

            StretchComboBox(_dbTypeDropdown);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }

        private void OnUpdate()
        {
            try {
                // The dropdown is a DropDownList whose SelectedIndex is set to 0 during setup, so
                // this index always names a DbType entry.
                var selectedType = (DbType)_dbTypeDropdown.Items[_dbTypeDropdown.SelectedIndex];
                var newPath = _databasePath.Text;
                var reopen = !String.Equals(_dbPath, newPath, StringComparison.OrdinalIgnoreCase);
                if (reopen)
                {
                    _db = new StalkerDB(newPath, selectedType.Code);
                }
            } catch (Exception e) {
                // Clearing _db on failure makes the refresh below empty the list rather than keep
                // showing files from a database that failed to open.
                _db = null;
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _fileView.BeginUpdate();
            _fileView.Items.Clear();

            if (_db != null)
            {
                // Both the filter and each name are upper-cased, so matching is a case-insensitive
                // substring test; for example "ui" matches "CONFIG/UI/menu.xml".
                var filter = _filter.Text.ToUpper();

                if (filter.Length == 0)
                { 
                    foreach(var file in _db.GetFiles())
                    {
                        _fileView.Items.Add(file);
                    }
                }
                else
                {
                    foreach (var file in _db.GetFiles())
                    {
                        if (file.ToUpper().Contains(filter))
                        {
                            _fileView.Items.Add(file);
                        }
                    }
                }
            }

            _fileView.EndUpdate();
        }

        private void OnExtract()
        {
            if (_db != null)
            {
                // List entries are the file name strings returned by GetFiles, so ToString gives
                // back the name to extract.
                foreach(var fileName in _fileView.SelectedItems)
                {
                    FileExtractor.Extract(_db, fileName.ToString(), _outputPath.Text);
                }
            }
        }

        private void OnDatabasePathChanged()
        {
            _updateButton.Enabled = Directory.Exists(_databasePath.Text);
        }

        private void UpdateExtractButton()
        {
            _extractButton.Enabled = Directory.Exists(_outputPath.Text) && (0 < _fileView.SelectedItems.Count);
        }

        private void InitializeComponent()
        {
            _bottomPanel = new TableLayoutPanel();
            _controlsPanel = new TableLayoutPanel();
            _databaseLabel = new Label();
            _databasePath = new System.Windows.Forms.TextBox();
            _extractButton = new System.Windows.Forms.Button();
            _fileView = new ListBox();
            _filter = new System.Windows.Forms.TextBox();
            _filterLabel = new Label();
            _filterPanel = new TableLayoutPanel();
            _dbTypeDropdown = new ComboBox();
            _outputPath = new System.Windows.Forms.TextBox();
            _outputLabel = new Label();
            _parameterPanel = new TableLayoutPanel();
            _updateButton = new System.Windows.Forms.Button();
            _controlsPanel.SuspendLayout();
            _parameterPanel.SuspendLayout();
            SuspendLayout();
            // 
            // bottomPanel
            // 
            _bottomPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 1F));
            _bottomPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            _bottomPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            _bottomPanel.Controls.Add(_filterPanel, 0, 0);
            _bottomPanel.Controls.Add(_controlsPanel, 0, 1);
            _bottomPanel.AutoSize = true;
            _bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            _bottomPanel.Margin = new System.Windows.Forms.Padding(0);
            // 
            // controlsPanel
            // 
            _controlsPanel.Margin = new System.Windows.Forms.Padding(0);
            _controlsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            _controlsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            _controlsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            _controlsPanel.Controls.Add(_updateButton, 0, 0);
            _controlsPanel.Controls.Add(_extractButton, 1, 0);
            _controlsPanel.AutoSize = true;
            // 
            // databaseLabel
            // 
            _databaseLabel.AutoSize = true;
            _databaseLabel.Margin = new System.Windows.Forms.Padding(0, 0, 7, 7);
            _databaseLabel.Anchor = AnchorStyles.Left;
            _databaseLabel.Text = "Database folder";
            // 
            // databasePath
            // 
            _databasePath.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            _databasePath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            _databasePath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            _databasePath.Margin = new System.Windows.Forms.Padding(0, 0, 0, 7);
            _databasePath.TextChanged += (sender, e) => OnDatabasePathChanged();
            // 
            // dbTypeDropdown
            // 
            _dbTypeDropdown.Items.Add(new DbType(StalkerDB.Type.CS, "Clear Sky"));
            _dbTypeDropdown.Items.Add(new DbType(StalkerDB.Type.SoC_en, "English SoC"));
            _dbTypeDropdown.Items.Add(new DbType(StalkerDB.Type.SoC_ru, "Russian SoC"));
            _dbTypeDropdown.Anchor = AnchorStyles.Left;
            _dbTypeDropdown.DropDownStyle = ComboBoxStyle.DropDownList;
            _dbTypeDropdown.Margin = new System.Windows.Forms.Padding(7, 0, 0, 7);
            _dbTypeDropdown.SelectedIndex = 0;
            // 
            // extractButton
            // 
            _extractButton.Margin = new System.Windows.Forms.Padding(0);
            _extractButton.Text = "Extract selected";
            _extractButton.AutoSize = true;
            _extractButton.Click += (sender, e) => OnExtract();
            _extractButton.Enabled = false;
            // 
            // fileView
            // 
            _fileView.Dock = System.Windows.Forms.DockStyle.Fill;
            _fileView.IntegralHeight = false;
            _fileView.Margin = new System.Windows.Forms.Padding(0);
            _fileView.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            _fileView.Sorted = false;
            _fileView.SelectedValueChanged += (sender, e) => UpdateExtractButton();
            // 
            // filter
            // 
            _filter.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            _filter.Margin = new System.Windows.Forms.Padding(0);
            // 
            // filterLabel
            // 
            _filterLabel.Anchor = AnchorStyles.Left;
            _filterLabel.AutoSize = true;
            _filterLabel.Margin = new System.Windows.Forms.Padding(0, 0, 7, 0);
            _filterLabel.Text = "Filter";
            // 
            // filterPanel
            // 
            _filterPanel.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            _filterPanel.ColumnStyles.Add(new ColumnStyle());
            _filterPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 1F));
            _filterPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            _filterPanel.Controls.Add(_filterLabel, 0, 0);
            _filterPanel.Controls.Add(_filter, 1, 0);
            _filterPanel.AutoSize = true;
            _filterPanel.Margin = new System.Windows.Forms.Padding(0, 7, 0, 12);
            // 
            // outputLabel
            // 
            _outputLabel.AutoSize = true;
            _outputLabel.Margin = new System.Windows.Forms.Padding(0, 0, 7, 7);
            _outputLabel.Anchor = AnchorStyles.Left;
            _outputLabel.Text = "Output";
            // 
            // outputPath
            // 
            _outputPath.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            _outputPath.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            _outputPath.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            _outputPath.Margin = new System.Windows.Forms.Padding(0, 0, 0, 7);
            _outputPath.TextChanged += (sender, e) => UpdateExtractButton();
            // 
            // parameterPanel
            // 
            _parameterPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            _parameterPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(SizeType.Percent, 1F));
            _parameterPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            _parameterPanel.Controls.Add(_databaseLabel, 0, 0);
            _parameterPanel.Controls.Add(_databasePath, 1, 0);
            _parameterPanel.Controls.Add(_dbTypeDropdown, 2, 0);
            _parameterPanel.Controls.Add(_outputLabel, 0, 1);
            _parameterPanel.Controls.Add(_outputPath, 1, 1);
            _parameterPanel.Dock = System.Windows.Forms.DockStyle.Top;
            _parameterPanel.AutoSize = true;
            _parameterPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            _parameterPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            _parameterPanel.Margin = new System.Windows.Forms.Padding(0);
            // 
            // updateButton
            // 
            _updateButton.Margin = new System.Windows.Forms.Padding(0, 0, 7, 0);
            _updateButton.Text = "Update";
            _updateButton.AutoSize = true;
            _updateButton.Click += (sender, e) => OnUpdate();
            _updateButton.Enabled = false;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(640, 396);
            Controls.Add(_fileView);
            Controls.Add(_parameterPanel);
            Controls.Add(_bottomPanel);
            Padding = new System.Windows.Forms.Padding(12);
            Text = Application.ProductName;
            _controlsPanel.ResumeLayout(false);
            _controlsPanel.PerformLayout();
            _parameterPanel.ResumeLayout(false);
            _parameterPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The dropdown's width is set to its widest item text plus 20 pixels of padding; for
        /// example, a widest item of 70 pixels gives a width of 90.
        /// </summary>
        void StretchComboBox(ComboBox box)
        {
            using (var g = CreateGraphics())
            {
                var font = box.Font;

                int padding = 20;

                int width = 0;
                foreach (var item in box.Items)
                {
                    width = Math.Max(width, ItemWidth(g, font, item));
                }
                box.Width = checked(width + padding);
            }
        }

        static int ItemWidth(Graphics g, Font font, object item)
        {
            // The measured width is fractional and is rounded up, so 63.2 becomes 64 and the text
            // is not clipped.
            return checked((int)Math.Ceiling(g.MeasureString(item.ToString(), font).Width));
        }

        /// <summary>
        /// The ComboBox shows the text from ToString, and OnUpdate casts the selected item back to
        /// read its Code.
        /// </summary>
        class DbType
        {
            readonly StalkerDB.Type _code;
            readonly string _text;

            public DbType(StalkerDB.Type code, string text)
            {
                _code = code;
                _text = text;
            }

            public StalkerDB.Type Code => _code;

            public override string ToString()
            {
                return _text;
            }
        }
    }
}
