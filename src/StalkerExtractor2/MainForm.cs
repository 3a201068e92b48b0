/*
 * Loads a StalkerDB from a chosen game folder and shows its backslash-separated file paths as a
 * sorted folder tree. It copies a selected file, or a whole subtree, into an output folder. Each
 * load replaces the db field and rebuilds the tree, and extraction reads from that db. The last
 * loaded folder is kept in Settings, given to the folder dialog on start and saved on close.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Stalker_Mod_Manager;

namespace StalkerExtractor2
{
    public partial class MainForm : Form
    {
        private StalkerDB db;
        
        /// <summary>
        /// Creates a new <see cref="MainForm"/> object.
        /// </summary>
        public MainForm()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
            
            // Selecting the first entry keeps SelectedIndex from being -1 when the load handler
            // casts it to StalkerDB.Type.
            typeComboBox.SelectedIndex = 0;
            
            // The sorter is set before any Sort call, so the sort in the load handler puts folders
            // ahead of files.
            treeView.TreeViewNodeSorter = new NodeSorter();
        }
        
        #region Overrides
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        #endregion
        
        #region Methods
        
        private void browseButton_Click(object sender, System.EventArgs e)
        {
            if (dataFolderBrowser.ShowDialog() == DialogResult.OK)
            {
                directoryTextBox.Text = dataFolderBrowser.SelectedPath;
            }
        }

        private void loadButton_Click(object sender, System.EventArgs e)
        {
            try {
                // The drop-down index (0, 1 or 2) is cast straight to the enum, so the item order
                // must match StalkerDB.Type's values.
                db = new StalkerDB(directoryTextBox.Text, (StalkerDB.Type)typeComboBox.SelectedIndex);
                treeView.Nodes.Clear();
                extractButton.Enabled = false;

                // For "config\misc\a.ltx" this finds or adds folder nodes "config", then "misc",
                // looked up by Name. It then adds the leaf "a.ltx" with the full path in Tag.
                foreach (string file in db.GetFiles())
                {
                    string[] parts = file.Split('\\');
                    TreeNodeCollection nodes = treeView.Nodes;
                    for (int i = 0; i < parts.Length - 1; i++)
                    {
                        // Only folder nodes are given a Name, so IndexOfKey matches folders and
                        // never a leaf.
                        int index = nodes.IndexOfKey(parts[i]);
                        if (index != -1)
                        {
                            nodes = nodes[index].Nodes;
                            continue;
                        }
                        TreeNode newNode = new TreeNode(parts[i]);
                        newNode.Name = parts[i];
                        nodes.Add(newNode);
                        nodes = newNode.Nodes;
                    }
                    TreeNode node = new TreeNode(parts[parts.Length - 1]);
                    node.Tag = file;
                    nodes.Add(node);
                }
                treeView.Sort();
                // The folder is remembered only after the whole load succeeds, and is written to
                // disk when the form closes.
                Settings.Default.LastFolder = directoryTextBox.Text;
            } catch (DirectoryNotFoundException ex) {
                // Only a missing folder whose message ends in "patches'." gets the hint box; any
                // other missing folder is rethrown.
                if (ex.Message.EndsWith("patches'."))
                    MessageBox.Show("You have to create a folder called patches in the game directory (not my fault)");
                else
                    throw ex;
			}
        }
        
        private void Extract_Click(object sender, System.EventArgs e)
        {
            if (extractFolderBrowser.ShowDialog() == DialogResult.OK) {
                Extract(extractFolderBrowser.SelectedPath, treeView.SelectedNode);
            }
        }
        
        /// <summary>
        /// A node without children is a file: its Tag path is joined to baseDir and copied there.
        /// Any other node visits each child in turn.
        /// </summary>
        private void Extract(string baseDir, TreeNode node)
        {
            if (node.Nodes.Count == 0)
            {
                string file = (string)node.Tag;
                string path = Path.Combine(baseDir, file);
                // A file whose joined path would land outside baseDir is skipped without notice.
                if (!IsInsideFolder(baseDir, path))
                    return;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                Stream input = db.OpenRead(file);
                Stream output = null;
                
                try {
                    try {
                        output = File.Create(path);
                    } catch (UnauthorizedAccessException) {
                        // If the target can't be created for access reasons, the data goes to a
                        // randomly named file in the same folder.
                        output = File.OpenWrite(Path.Combine(Path.GetDirectoryName(path), Path.GetRandomFileName()));
                    }

                    byte[] bytes = new byte[1024];
                    // The copy runs in 1 KB chunks until Read returns 0 or throws
                    // EndOfStreamException.
                    while (true)
                    {
                        try {
                            int r = input.Read(bytes, 0, bytes.Length);
                            if (r == 0)
                                break;
                            output.Write(bytes, 0, r);
                        } catch (EndOfStreamException) { break; }
                    }
                } finally {
                    input.Close();
                    if (output != null)
                        output.Close();
                }
                return;
            }
            foreach (TreeNode child in node.Nodes)
            {
                Extract(baseDir, child);
            }
        }
        
        /// <summary>
        /// Both paths are resolved to full form and compared case-insensitively, and the added
        /// separator stops "C:\out" matching "C:\outer\x". For baseDir "C:\out" and file "..\x" the
        /// full path is "C:\x", so the check fails.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        
        private class NodeSorter : IComparer 
        {
            public int Compare(Object a, Object b) 
            {
                TreeNode nodeA = (TreeNode) a;
                TreeNode nodeB = (TreeNode) b;

                // Folders (nodes with children) sort before files. Two nodes of the same kind fall
                // back to culture-aware text order, so "data" comes before "a.ltx".
                if (nodeA.Nodes.Count == 0 && nodeB.Nodes.Count > 0)
                    return 1;
                if (nodeA.Nodes.Count > 0 && nodeB.Nodes.Count == 0)
                    return -1;

                return nodeA.Text.CompareTo(nodeB.Text);
            }
        }
        
        #endregion
        
        #region Event Handling
        
        
        private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Any selected node, folder or file, enables extraction of that node's subtree.
            extractButton.Enabled = treeView.SelectedNode != null;
        }
        
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            dataFolderBrowser.SelectedPath = Settings.Default.LastFolder;
        }
        
        void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            Settings.Default.Save();
        }
        
        #endregion
    }
}
