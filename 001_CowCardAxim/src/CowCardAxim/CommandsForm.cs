/*
 * Shows the command lists a caller passes in as a grid, fills in each row's details on a
 * background thread, and lets the user open, post, delete or leave. The caller runs setCommands
 * with FileInfo objects before the form loads, because the Load handler starts backGroundRun,
 * which clones commandFiles and calls load on each entry, marshalling a grid refresh to the UI
 * thread after each. Clicking a cell selects that row and enables the buttons the entry allows.
 * Open and Cancel set stopThread to end the loader and close the form; afterwards the caller reads
 * cancelled and getSelectedCommand.
 */
namespace CowCardAxim
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using Translation;
    
    public class CommandsForm : Form
    {
        private Button buttonOpen;
        private DataGrid commandsGrid;
        private ArrayList commandFiles;
        private Thread loadThread;
        protected bool threadDone;
        private Button buttonExit;
        protected bool stopThread;
        private DataGridTableStyle tableStyle;
        private DataGridTextBoxColumn file;
        private DataGridTextBoxColumn progress;
        private DataGridTextBoxColumn descr;
        private Button buttonPost;
        private Button buttonDelete;
        public bool cancelled;

        /// <summary>
        /// When beforeRefresh is true, the layout makes room for a warning label and a Refresh Now
        /// button. The grid moves from (2,0) to (2,43) and shrinks from 254 to 194 pixels high, so
        /// it ends at 237, just above the new button at y 240. Delete moves right from x 61 to 90
        /// because Open is hidden.
        /// </summary>
        public CommandsForm(bool beforeRefresh)
        {
            this.InitializeComponent();
            base.Text = Translator.XL2(base.Text);
            if (beforeRefresh)
            {
                // The button keeps its buttonCancel_Click handler, so Cancel still sets cancelled.
                this.buttonExit.Text = Translator.XL2("Cancel");
                this.buttonOpen.Visible = false;
                Point location = this.buttonDelete.Location;
                location.X += 29;
                this.buttonDelete.Location = location;
                location = this.commandsGrid.Location;
                location.Y += 43;
                this.commandsGrid.Location = location;
                Size size = this.commandsGrid.Size;
                size.Height -= 60;
                this.commandsGrid.Size = size;
                Label label = new Label();
                label.Text = Translator.XL2("These lists have been used but not delivered.") + "\n" + Translator.XL2("Consider posting in-progress lists before continuing the refresh!");
                label.Location = new Point(2, 0);
                label.Size = new Size(236, 45);
                label.ForeColor = Color.Yellow;
                label.TextAlign = ContentAlignment.TopCenter;
                base.Controls.Add(label);
                Button button = new Button();
                button.Text = Translator.XL2("Refresh Now");
                button.Size = new Size(118, 24);
                button.Location = new Point(61, 240);
                // Refresh Now reuses the Open handler, which closes the form without setting
                // cancelled.
                button.Click += new EventHandler(this.buttonOpen_Click);
                base.Controls.Add(button);
                base.Text = Translator.XL2("Command Lists");
            }
            else
            {
                this.buttonExit.Text = Translator.XL2("Exit");
                base.Text = Translator.XL2("Command Lists");
            }
            this.buttonPost.Text = Translator.XL2("Post");
            this.buttonDelete.Text = Translator.XL2("Delete");
            this.buttonOpen.Text = Translator.XL2("Open_");
        }

        private void refreshCommands(object sender, EventArgs e)
        {
            this.commandsGrid.Refresh();
        }

        /// <summary>
        /// Rows come out in path order, not input order. Full names are sorted with the default
        /// string comparer, and then a CommandFile is built for each sorted path. Both loops run
        /// commands.Count times because list holds exactly one name per input.
        /// </summary>
        public void setCommands(ArrayList commands)
        {
            int index;
            ArrayList list = new ArrayList();
            for (index = 0; index < commands.Count; index++)
            {
                FileInfo info = (FileInfo) commands[index];
                list.Add(info.FullName);
            }
            list.Sort();
            this.commandFiles = new ArrayList();
            for (index = 0; index < commands.Count; index++)
            {
                CommandFile file = new CommandFile((string) list[index]);
                this.commandFiles.Add(file);
            }
            // The table style's MappingName "ArrayList" matches this source type, so only the Name
            // and Progress columns it defines are shown.
            this.commandsGrid.DataSource = this.commandFiles;
            this.commandsGrid.Refresh();
        }

        /// <summary>
        /// Returns an empty string, never null, when no row is selected.
        /// </summary>
        public string getSelectedCommand()
        {
            CommandFile selectedCommandFile = this.getSelectedCommandFile();
            if (selectedCommandFile == null)
            {
                return "";
            }
            return selectedCommandFile.fullName;
        }

        /// <summary>
        /// Returns null when there is no current row, when the list is empty, or when the current
        /// row index is past the end, which can happen after a delete shrinks the list.
        /// </summary>
        public CommandFile getSelectedCommandFile()
        {
            if ((this.commandsGrid.CurrentRowIndex < 0) || (this.commandFiles.Count == 0))
            {
                return null;
            }
            if (this.commandsGrid.CurrentRowIndex > (this.commandFiles.Count - 1))
            {
                return null;
            }
            return (CommandFile) this.commandFiles[this.commandsGrid.CurrentRowIndex];
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Open, Post and Delete start disabled, and selectRow enables them once a row is clicked.
        /// The four 58-pixel buttons sit in a row at y 267 under the 236x254 grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.commandsGrid = new DataGrid();
            this.tableStyle = new DataGridTableStyle();
            this.descr = new DataGridTextBoxColumn();
            this.progress = new DataGridTextBoxColumn();
            this.file = new DataGridTextBoxColumn();
            this.buttonOpen = new Button();
            this.buttonExit = new Button();
            this.buttonPost = new Button();
            this.buttonDelete = new Button();
            base.SuspendLayout();
            this.commandsGrid.BackgroundColor = Color.FromArgb(128, 128, 128);
            this.commandsGrid.Location = new Point(2, 0);
            this.commandsGrid.Name = "commandsGrid";
            this.commandsGrid.RowHeadersVisible = false;
            this.commandsGrid.Size = new Size(236, 254);
            this.commandsGrid.TabIndex = 4;
            this.commandsGrid.TableStyles.Add(this.tableStyle);
            this.commandsGrid.MouseDown += new MouseEventHandler(this.selectRow);
            this.tableStyle.GridColumnStyles.Add(this.descr);
            this.tableStyle.GridColumnStyles.Add(this.progress);
            this.tableStyle.MappingName = "ArrayList";
            this.descr.Format = "";
            this.descr.FormatInfo = null;
            this.descr.HeaderText = "Name";
            this.descr.MappingName = "Description";
            this.descr.Width = 155;
            this.progress.Format = "";
            this.progress.FormatInfo = null;
            this.progress.HeaderText = "Progress";
            this.progress.MappingName = "Progress";
            this.progress.Width = 75;
            this.file.Format = "";
            this.file.FormatInfo = null;
            this.buttonOpen.Enabled = false;
            this.buttonOpen.Location = new Point(121, 267);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new Size(58, 24);
            this.buttonOpen.TabIndex = 3;
            this.buttonOpen.Text = "Open";
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            this.buttonExit.Location = new Point(1, 267);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new Size(58, 24);
            this.buttonExit.TabIndex = 2;
            this.buttonExit.Text = "Exit";
            this.buttonExit.Click += new EventHandler(this.buttonCancel_Click);
            this.buttonPost.Enabled = false;
            this.buttonPost.Location = new Point(181, 267);
            this.buttonPost.Name = "buttonPost";
            this.buttonPost.Size = new Size(58, 24);
            this.buttonPost.TabIndex = 1;
            this.buttonPost.Text = "Post";
            this.buttonPost.Click += new EventHandler(this.buttonPost_Click);
            this.buttonDelete.Enabled = false;
            this.buttonDelete.Location = new Point(61, 267);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(58, 24);
            this.buttonDelete.TabIndex = 0;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            this.AutoScaleDimensions = new SizeF(96f, 96f);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.SteelBlue;
            base.ClientSize = new Size(240, 294);
            base.ControlBox = false;
            base.Controls.Add(this.buttonDelete);
            base.Controls.Add(this.buttonPost);
            base.Controls.Add(this.buttonExit);
            base.Controls.Add(this.buttonOpen);
            base.Controls.Add(this.commandsGrid);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "CommandsForm";
            this.Text = "Command Lists";
            base.Load += new EventHandler(this.Form_Loading);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Loading starts only once the form loads, so the grid is already bound and shown while
        /// the details arrive.
        /// </summary>
        private void Form_Loading(object sender, EventArgs e)
        {
            ThreadStart start = new ThreadStart(this.backGroundRun);
            this.loadThread = new Thread(start);
            this.loadThread.Start();
        }

        /// <summary>
        /// Only clicks on a cell count; clicks on a header or the background leave the selection
        /// and the buttons as they were. Post follows isPostable, and Delete and Open are offered
        /// only for lists that are not yet posted. Any exception, such as one from a row outside
        /// commandFiles, is caught, and the click then does nothing more.
        /// </summary>
        private void selectRow(object sender, MouseEventArgs e)
        {
            DataGrid.HitTestInfo info = this.commandsGrid.HitTest(e.X, e.Y);
            if (info.Type == DataGrid.HitTestType.Cell)
            {
                int index;
                try
                {
                    for (index = 0; index < this.commandFiles.Count; index++)
                    {
                        if (this.commandsGrid.IsSelected(index))
                        {
                            this.commandsGrid.UnSelect(index);
                        }
                    }
                    this.commandsGrid.CurrentCell = new DataGridCell(info.Row, info.Column);
                    this.commandsGrid.Select(info.Row);
                    this.buttonPost.Enabled = ((CommandFile) this.commandFiles[info.Row]).isPostable();
                    this.buttonDelete.Enabled = !((CommandFile) this.commandFiles[info.Row]).isPosted();
                    this.buttonOpen.Enabled = !((CommandFile) this.commandFiles[info.Row]).isPosted();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The loader thread cannot touch the grid directly, so the refresh runs on the UI thread.
        /// Invoke blocks the loader until the refresh finishes.
        /// </summary>
        private void invokeRefreshCommands()
        {
            base.Invoke(new EventHandler(this.refreshCommands));
        }

        private void backGroundRun()
        {
            int index;
            // The loader walks its own copy, so a list deleted meanwhile does not shift the ones
            // still to load.
            ArrayList files = (ArrayList) this.commandFiles.Clone();
            this.stopThread = false;
            this.threadDone = false;
            index = 0;
            // The loop ends when Open or Cancel sets stopThread, or when the loader passes its
            // last file and sets the flag itself.
            while (!this.stopThread)
            {
                try
                {
                    if (index < files.Count)
                    {
                        CommandFile file = (CommandFile) files[index];
                        file.load();
                        index++;
                        Thread.Sleep(10);
                        this.invokeRefreshCommands();
                    }
                    else
                    {
                        this.stopThread = true;
                    }
                }
                catch (Exception)
                {
                    // A file whose load throws is skipped, so one bad list neither stops the rest
                    // nor makes the loop retry it forever.
                    index++;
                }
            }
            // This is set only after the loop exits, so threadDone being true means no further
            // load or refresh will run.
            this.threadDone = true;
        }

        /// <summary>
        /// Leaves cancelled false, unlike buttonCancel_Click. The loader stops before it starts
        /// another file.
        /// </summary>
        private void buttonOpen_Click(object sender, EventArgs e)
        {
            this.stopThread = true;
            base.Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.cancelled = true;
            this.stopThread = true;
            base.Close();
        }

        /// <summary>
        /// The confirmation defaults to No (Button2). After posting, all three buttons stay
        /// disabled until the next click on a cell, and the grid is redrawn to show the new
        /// progress.
        /// </summary>
        private void buttonPost_Click(object sender, EventArgs e)
        {
            CommandFile selectedCommandFile = this.getSelectedCommandFile();
            if (selectedCommandFile != null)
            {
                if (!selectedCommandFile.isPostable())
                {
                    return;
                }
                if (DialogResult.No == MessageBox.Show(selectedCommandFile.Filename + "\n" + selectedCommandFile.Progress + "\n" + selectedCommandFile.Description + "\n\nAre you sure you want to post the command list?", "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    return;
                }
                selectedCommandFile.Post();
                this.buttonDelete.Enabled = false;
                this.buttonOpen.Enabled = false;
                this.buttonPost.Enabled = false;
                this.refreshCommands(null, null);
            }
        }

        /// <summary>
        /// After deleting the list, this removes the entry from commandFiles and closes the form
        /// once no entries remain.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            CommandFile selectedCommandFile = this.getSelectedCommandFile();
            if (selectedCommandFile != null)
            {
                if (DialogResult.No == MessageBox.Show(selectedCommandFile.Filename + "\n" + selectedCommandFile.Progress + "\n" + selectedCommandFile.Description + "\n\nAre you sure you want to delete the command list?", "Are you sure?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    return;
                }
                selectedCommandFile.Delete();
                this.commandFiles.Remove(selectedCommandFile);
                this.buttonDelete.Enabled = false;
                this.buttonOpen.Enabled = false;
                this.buttonPost.Enabled = false;
                if (this.commandFiles.Count == 0)
                {
                    base.Close();
                }
                else
                {
                    // ArrayList raises no change events, so the grid only sees the removal when
                    // its source is set to null and then back to the list.
                    this.commandsGrid.DataSource = null;
                    this.commandsGrid.DataSource = this.commandFiles;
                    this.commandsGrid.Invalidate();
                    this.commandsGrid.Refresh();
                }
            }
        }
    }
}
