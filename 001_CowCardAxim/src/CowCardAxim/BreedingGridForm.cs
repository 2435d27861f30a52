/*
 * Lets a user key breeding records into a grid, save them as they change, and then post them or
 * zap them. Posted and zapped sets are shown on their own tabs. The constructor builds the
 * unposted grid and its column styles in code, scaled to the screen DPI. It binds that grid and
 * the Info grid to one shared BreedingGridModel and loads the saved unposted set. OnLoad
 * translates the captions and fills the Posted and Zapped lists. If a ZBGRID file exists in the
 * herd's Lists folder, OnLoad also builds a pen to-do list and replays the selections saved in
 * that file. Keypad buttons become key presses sent to the grid, and most edit handlers call
 * persist on the model straight after changing it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace CowCardAxim
{
	/// <summary>
	/// Summary description for BreedingGridForm.
	/// </summary>
	public class BreedingGridForm : System.Windows.Forms.Form, TodoListener
	{
		private System.Windows.Forms.Button buttonZap;
		private System.Windows.Forms.Button buttonExit;
		/// <summary>
		/// The keypad buttons share buttonVK_Click, which sends the first character of each caption
		/// to the grid as a key press.
		/// </summary>
		private System.Windows.Forms.Button buttonVK_BS;
		private System.Windows.Forms.Button buttonVK_CLEAR;
		private System.Windows.Forms.Button buttonVK_ENTER;
		private System.Windows.Forms.Button buttonVK_DOT;
		private System.Windows.Forms.Button buttonVK_00;
		private System.Windows.Forms.Button buttonVK_09;
		private System.Windows.Forms.Button buttonVK_08;
		private System.Windows.Forms.Button buttonVK_07;
		private System.Windows.Forms.Button buttonVK_06;
		private System.Windows.Forms.Button buttonVK_05;
		private System.Windows.Forms.Button buttonVK_04;
		private System.Windows.Forms.Button buttonVK_03;
		private System.Windows.Forms.Button buttonVK_02;
		private System.Windows.Forms.Button buttonVK_01;
		private System.Windows.Forms.Button buttonDirection;
		private System.Windows.Forms.Button buttonPost;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageUnposted;
		private System.Windows.Forms.TabPage tabPagePosted;
		private System.Windows.Forms.DataGrid gridPostedBreedings;
		public System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.TabPage tabPageZapped;
		private System.Windows.Forms.DataGrid gridZappedBreedings;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle2;
		/// <summary>
		/// Column layout of the unposted grid, built in the constructor: Row, ID, Sire, BredCode
		/// and Tech.
		/// </summary>
		private System.Windows.Forms.DataGridTableStyle bredTableStyle;
		private System.Windows.Forms.DataGridTextBoxColumn bredColumnRow;
		private System.Windows.Forms.DataGridTextBoxColumn bredColumnCowID;
		private System.Windows.Forms.DataGridTextBoxColumn bredColumnServiceSire;
		private System.Windows.Forms.DataGridTextBoxColumn bredColumnBredCode;
		private System.Windows.Forms.DataGridTextBoxColumn bredColumnTech;
		/// <summary>
		/// Layout of the Info grid: Row and ID, then one column for each configured breeding item,
		/// mapped by slot as Item1 to Item8.
		/// </summary>
		private System.Windows.Forms.DataGridTableStyle infoTableStyle;
		private System.Windows.Forms.DataGridTextBoxColumn infoColumnRow;
		private System.Windows.Forms.DataGridTextBoxColumn infoColumnCowID;
		private System.Windows.Forms.Button buttonFillSire;
		private System.Windows.Forms.Button buttonFillCode;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
		private System.Windows.Forms.Button buttonViewCow;
		private System.Windows.Forms.Button buttonRFID;
		private System.Windows.Forms.CheckBox checkBoxScreenCow;
		private System.Windows.Forms.CheckBox checkBoxDisableEntry;
		private System.Windows.Forms.TabPage tabPageInfo;
		private System.Windows.Forms.DataGrid gridBreedingInfo;
		private System.Windows.Forms.TabPage tabPageTodo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxPens;
		private System.Windows.Forms.ListBox listBoxTodo;

		/// <summary>
		/// Created on first use and reused on later clicks; Dispose releases both.
		/// </summary>
		private ViewCowForm vcf;
		private BreedingPostForm bpf;

		  /// <summary>
		  /// Created in the constructor, not in InitializeComponent. The SortedSireList and
		  /// SiresQuickList setters dereference it, so they need the constructor to have run.
		  /// </summary>
		  private BreedingGrid gridUnpostedBreedings;
		
		/// <summary>
		/// The single data source of both the unposted grid and the Info grid, so an edit in one
		/// shows in the other.
		/// </summary>
		private BreedingGridModel breedingGridModel;
		/// <summary>
		/// Assigned only through the Herd property. Posting, the posted and zapped views, Fill
		/// Code, View and the pen combo all read it.
		/// </summary>
		private Herd herd;

		/// <summary>
		/// The setter stores the list here and hands the same reference to the grid. Fill Sire
		/// passes this field to InitSireIDForm. There is no getter.
		/// </summary>
		private System.Collections.ArrayList sortedSireList = new System.Collections.ArrayList();
		public System.Collections.ArrayList SortedSireList 
		{
			set	{sortedSireList = value; gridUnpostedBreedings.SortedSireList = sortedSireList;}
		}
			
		private System.Collections.ArrayList siresQuickList = new System.Collections.ArrayList();
		public System.Collections.ArrayList SiresQuickList 
		{
			set	{siresQuickList = value; gridUnpostedBreedings.SiresQuickList = siresQuickList;}
		}
			


		/// <summary>
		/// Set by setPlayCowFoundSound. processScan plays the CowFound sound only when this is true
		/// and the scan method is "R".
		/// </summary>
		private bool playCowFoundSound;
			
		public BreedingGridForm() 
		{
			InitializeComponent();
		
			// Both factors are the screen's auto-scale dimensions divided by the design-time 96 DPI.
			// Every width below is a design-time number times one of these, truncated to int. If
			// scale_x were 1.25, the 25-unit Row column would become 31 pixels.
			float scale_x = base.CurrentAutoScaleDimensions.Width/96F;
			float scale_y = base.CurrentAutoScaleDimensions.Height/96F;
			
			// do whatever we can to dump control scaling and let me do my own					
			int gridWidth = (int)(scale_x*192);
			int gridHeight = (int)(scale_y*95);
			
			// The grid size comes from a 192 by 95 design size; at scale 1.0 the grid is exactly
			// 192 by 95 pixels.
			gridUnpostedBreedings = new BreedingGrid();
			// Registers this form as the grid's to-do listener, so the grid can call back into the
			// to-do methods below.
			gridUnpostedBreedings.setTodoListener(this);			

			gridUnpostedBreedings.Location = new System.Drawing.Point(0, 0);
			gridUnpostedBreedings.Size = new System.Drawing.Size(gridWidth, gridHeight);
			gridUnpostedBreedings.Text = "breedingGrid";			
			this.tabPageUnposted.Controls.Add(gridUnpostedBreedings);
			// Tap and hold on the grid inserts or deletes a breeding record at the selected cell.
			gridUnpostedBreedings.ContextMenu = new ContextMenu(new MenuItem[] {
				new MenuItem(Translation.Translator.XL2("Insert"), new EventHandler(this.menuItemInsert_Click)),
				new MenuItem(Translation.Translator.XL2("Delete"), new EventHandler(this.menuItemDelete_Click))});
						
			bredTableStyle = new DataGridTableStyle();
			// A DataGrid uses the style whose MappingName matches the type name of its list
			// source. That is why this style names the model type, while the posted and zapped
			// styles name FileInfo[].
			bredTableStyle.MappingName = "BreedingGridModel";
			// The keypad and the pickers fill the cells, as on the device, whose grid has no editor.
			bredTableStyle.ReadOnly = true;
			
			bredColumnRow = new DataGridTextBoxColumn();
			bredColumnRow.HeaderText = Translation.Translator.XL2("Row");
			bredColumnRow.MappingName = "Row";
			bredColumnRow.NullText = "(null)";
			bredColumnRow.Width = (int)(scale_x*25);
			bredTableStyle.GridColumnStyles.Add(bredColumnRow);
			
			bredColumnCowID = new DataGridTextBoxColumn();
			bredColumnCowID.HeaderText = Translation.Translator.XL2("Id");
			bredColumnCowID.MappingName = "ID";
			bredColumnCowID.NullText = "(null)";
			bredColumnCowID.Width = (int)(scale_x*50);
			bredTableStyle.GridColumnStyles.Add(bredColumnCowID);

			bredColumnServiceSire = new DataGridTextBoxColumn();
			bredColumnServiceSire.HeaderText = Translation.Translator.XL2("Sire");
			bredColumnServiceSire.MappingName = "Sire";
			bredColumnServiceSire.NullText = "(null)";
			bredColumnServiceSire.Width = (int)(scale_x*60);
			bredTableStyle.GridColumnStyles.Add(bredColumnServiceSire);

			bredColumnBredCode = new DataGridTextBoxColumn();
			bredColumnBredCode.HeaderText = Translation.Translator.XL2("BC");
			bredColumnBredCode.MappingName = "BredCode";
			bredColumnBredCode.NullText = "(null)";
			bredColumnBredCode.Width = (int)(scale_x*20);
			bredTableStyle.GridColumnStyles.Add(bredColumnBredCode);

			bredColumnTech = new DataGridTextBoxColumn();
			bredColumnTech.HeaderText = Translation.Translator.XL2("TC");
			bredColumnTech.MappingName = "Tech";
			bredColumnTech.NullText = "(null)";
			bredColumnTech.Width = (int)(scale_x*20);
			bredTableStyle.GridColumnStyles.Add(bredColumnTech);
            
			// The editor-hiding handlers below are hooked up only after the style is attached to
			// the grid.
			gridUnpostedBreedings.TableStyles.Add(bredTableStyle);
			// Mono's grid opens a text box on the current cell, which hides what the keypad types;
			// the device's grid has none, so it is kept hidden.
			foreach(DataGridTextBoxColumn column in bredTableStyle.GridColumnStyles)
				column.TextBox.VisibleChanged += new EventHandler(this.hideCellEditor);
		
			// The model is created after the table style is in place. Its refreshPostedSets event
			// is wired to refreshPostedTable, which reloads the Posted tab.
			breedingGridModel = new BreedingGridModel();
			this.gridUnpostedBreedings.setDataSource(breedingGridModel);			
			breedingGridModel.refreshPostedSets +=new BreedingGridModel.refreshPostedSetsHandler(this.refreshPostedTable);
		
			infoTableStyle = new DataGridTableStyle();
			infoTableStyle.MappingName = "BreedingGridModel";
			infoTableStyle.ReadOnly = true;
			
			infoColumnRow = new DataGridTextBoxColumn();
			infoColumnRow.HeaderText = Translation.Translator.XL2("Row");
			infoColumnRow.MappingName = "Row";
			infoColumnRow.NullText = "(null)";
			infoColumnRow.Width = (int)(scale_x*25);
			infoTableStyle.GridColumnStyles.Add(infoColumnRow);
			
			infoColumnCowID = new DataGridTextBoxColumn();
			infoColumnCowID.HeaderText = Translation.Translator.XL2("Id");
			infoColumnCowID.MappingName = "ID";
			infoColumnCowID.NullText = "(null)";
			infoColumnCowID.Width = (int)(scale_x*50);
			infoTableStyle.GridColumnStyles.Add(infoColumnCowID);

			// Holds the running total of positive item numbers; it decides below whether the Info
			// tab is kept.
			int itemNumberSum = 0;
			int[] breedingItems = MainForm.instance.cowCard.herd.overhead.breedingItems;
			if(breedingItems != null && breedingItems.Length > 0)	{
				// At most eight slots are read. With ten configured items, only the first eight
				// can get columns, and itemNumbers has length 8.
				int items = Math.Min(8, breedingItems.Length);
				int[] itemNumbers = new int[items];
				
				for(int ii = 0; ii < items; ii++)	{
					object o = breedingItems[ii];
					itemNumbers[ii]=0;								
					if(o != null)	{
						int itemIndex = (int)o;
						// Slots with zero or negative numbers get no column and stay 0 in itemNumbers.
						// For breedingItems = {3, 0, 5}, columns Item1 and Item3 are added and
						// itemNumbers is {3, 0, 5}.
						if(itemIndex > 0)	{
							itemNumberSum = itemNumberSum + itemIndex;
							itemNumbers[ii]=itemIndex;	
							DataGridTextBoxColumn gridColumn;
							gridColumn = new DataGridTextBoxColumn();
							try	{
								// Item numbers are 1-based indexes into itemDefs. A missing
								// definition, or an index past the end, throws and falls back to
								// the header "#N". For example, item 12 with only ten definitions
								// gets the header "#12".
								string itemName = MainForm.instance.cowCard.herd.overhead.itemDefs[itemIndex-1].name;
								
								if(itemName==null || itemName.Length == 0)	{
									gridColumn.HeaderText = "#"+itemIndex;
								}
								else	{
									gridColumn.HeaderText = itemName;
								}
							}
							catch(Exception){
								gridColumn.HeaderText = "#"+itemIndex;
							}
							// The column maps to the slot position, not the item number: slot 3
							// holding item 5 maps to Item3.
							gridColumn.MappingName = "Item"+(ii+1);
							gridColumn.NullText = "(null)";
							gridColumn.Width = (int)(scale_x*50);
							infoTableStyle.GridColumnStyles.Add(gridColumn);									
						}												
					}														
				}
				// Set only when at least one slot is configured. If there are no breeding items,
				// Breeding.breedingItemNumbers is left unchanged.
				Breeding.breedingItemNumbers = itemNumbers;
			}

			// itemNumberSum is the sum of the positive item numbers, so zero means no item column
			// was added and the Info tab is dropped.
			if(itemNumberSum == 0)	{
        tabControl1.TabPages.RemoveAt(tabControl1.TabPages.IndexOf(tabPageInfo));
			}

			// Row headers are hidden on all four grids, leaving the Row column to number the rows.
			gridUnpostedBreedings.RowHeadersVisible = false;
			gridPostedBreedings.RowHeadersVisible = false;
			gridZappedBreedings.RowHeadersVisible = false;
			gridBreedingInfo.RowHeadersVisible = false;

			try	{
				// Any exception while loading the saved unposted set causes the file to be
				// archived and its path shown to the user. The form then continues with whatever
				// the model holds.
				breedingGridModel.retrievePersistedSet(100);
			}
			catch (Exception)	{
				string archivePath = breedingGridModel.archiveCorruptPersistedSet();

				MessageBox.Show(String.Format(Translation.Translator.XL2("Your unposted breeding data is corrupt!\n\nIt has been archived to {0}"), archivePath));
			}

			// Reset the data source so things don't break later in strange ways,
			// such as sires not showing when revisiting the form later.
			// This was described in TT 17172.

			gridUnpostedBreedings.DataSource = null;
			gridUnpostedBreedings.DataSource = breedingGridModel;

			// The Info grid shares the unposted model, so refreshUnpostedTable invalidates both
			// grids.
			this.gridBreedingInfo.DataSource = breedingGridModel;
			gridBreedingInfo.TableStyles.Add(infoTableStyle);
				
			// Mono's DataGrid takes a current cell only once its window exists, and the Info grid
			// follows this grid's position, so both windows are made here.
			IntPtr gridWindow = gridUnpostedBreedings.Handle;
			gridWindow = gridBreedingInfo.Handle;
			// A home cell is selected only if no cell is current yet, so a cell restored with the
			// loaded set keeps its position.
			gridUnpostedBreedings.Invalidate();
			gridUnpostedBreedings.selectHomeCellIfNoneSelected();
			gridUnpostedBreedings.Focus();
			// The form always opens on the Unposted tab.
			tabControl1.SelectedIndex = 0;
		}


		/// <summary>
		/// Translated captions replace the designer text here. The keypad captions are left
		/// untranslated, because getKeyPressEvent reads their first letters.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)	
		{		
			buttonZap.Text = Translation.Translator.XL2("Zap");
			buttonExit.Text = Translation.Translator.XL2("Exit");
			buttonDirection.Text = Translation.Translator.XL2("Advance Down");
			buttonPost.Text = Translation.Translator.XL2("Post");
			tabPageUnposted.Text = Translation.Translator.XL2("Unposted");
			tabPageInfo.Text = Translation.Translator.XL2("Info");
			tabPagePosted.Text = Translation.Translator.XL2("Posted");
			dataGridTextBoxColumn1.HeaderText = Translation.Translator.XL2("Name");
			tabPageZapped.Text = Translation.Translator.XL2("Zapped");
			dataGridTextBoxColumn2.HeaderText = Translation.Translator.XL2("Name");
			tabPageTodo.Text = Translation.Translator.XL2("ToDo");
			label1.Text = Translation.Translator.XL2("Pen");
			buttonFillSire.Text = Translation.Translator.XL2("Fill Sire");
			buttonFillCode.Text = Translation.Translator.XL2("Fill Code");
			buttonViewCow.Text = Translation.Translator.XL2("View");
			buttonRFID.Text = Translation.Translator.XL2("Rfid");
			checkBoxScreenCow.Text = Translation.Translator.XL2("Screen Cow");
			checkBoxDisableEntry.Text = Translation.Translator.XL2("Disable Entry");
			this.Text = Translation.Translator.XL2("Breeding Grid");

			// Fills only the Posted and Zapped lists; the unposted set was already loaded in the
			// constructor.
			refreshTables(null, null);
					
			// The Lists folder is the herd file's directory plus the herd id plus "\Lists", passed
			// through hostPath. For a herd file in Data with herdId 7, that is Data\7\Lists before
			// hostPath. AssertDirectory is called on it before any file is searched.
			FileInfo cowCardFile = new FileInfo(MainForm.instance.cowCard.herd.getFileName());
			
			DirectoryInfo dir = new DirectoryInfo(NativeMethods.hostPath(cowCardFile.DirectoryName+'\\'+MainForm.instance.cowCard.herd.overhead.herdId+"\\Lists"));
			BRINENOR.StorageCard.AssertDirectory(dir);

                        FileInfo fileHandle = null;

			// The extensions are searched in this order and the last match wins, so ZBGRID.PST is
			// chosen over ZBGRID.WRK, which is chosen over ZBGRID.XML. Names are compared in upper
			// case, so zbgrid.xml also matches.
			string[] extensions = {".XML", ".WRK" , ".PST"};
			
			foreach(string ext in extensions)	{
				FileInfo[] files = dir.GetFiles("*"+ext);
				if(files != null)	{
	  				foreach(FileInfo fi in files)	{
						if(fi.Name.ToUpper().Equals("ZBGRID"+ext))	{
							fileHandle = fi;
						}
					}
				}
			}				
			
			if(fileHandle == null || !fileHandle.Exists)	{
				int index = tabControl1.TabPages.IndexOf(tabPageTodo);
				if(index>-1)	{
					tabControl1.TabPages.RemoveAt(index);
				}
			}
			else	{
				try	{
					// Stored before the file is parsed; persistCowSelection later appends every
					// selection to this file.
					breedingListFileName = fileHandle.FullName;

					// handle repopulation of breeding grid list
					// from a disk file
					ArrayList worklist = (ArrayList)Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeDeserialize(fileHandle.FullName);
					// The first entry of the worklist holds the cow list under "cows". The whole
					// worklist, first entry included, is passed to WorklistUtils.replay below.
					Hashtable top = (Hashtable)worklist[0];
					ArrayList cows = (ArrayList)top["cows"];						
					penTree = new PenTree(cows, MainForm.instance.cowCard.herd, new ArrayList(), null);														
			
					try	{
						IList list = penTree.getPenList();
						System.Collections.ArrayList comboList = new System.Collections.ArrayList();
						foreach(object o in list)	{
							comboList.Add(o.ToString());										
						}
						comboBoxPens.DataSource = comboList;										
						// A positive current pen selects its own item. Any other value, including
						// -1 for ALL, selects index 1. Exceptions in this block, such as a list
						// with fewer than two items, are ignored.
						if(MainForm.instance.cowCard.herd.currentPen > 0)	{
							comboBoxPens.SelectedItem = getItemForPen(MainForm.instance.cowCard.herd.currentPen);
						}
						else	{
							comboBoxPens.SelectedIndex = 1;
						}
					}
					catch(Exception)	{
					}
					// The selections are replayed in file order; each cow gets the done flag
					// the replay ends with.
					foreach(DictionaryEntry de in WorklistUtils.replay(worklist))	{
						try	{
							// Each replayed cow is marked on its own, so one failing entry does
							// not stop the others from being marked.
							penTree.markCow(de.Key, (bool)de.Value);
						}
						catch(Exception)	{
							// do nothing!
						}
					}
					
					int p = tabControl1.TabPages.IndexOf(tabPageTodo);
										
					if(p == -1)	{
						// The tab is added back if it is not present; refreshTodoList then writes
						// the count into its caption.
						tabControl1.TabPages.Add(tabPageTodo);
					}

					refreshTodoList();
																
				}
				catch(Exception x)	{
					MessageBox.Show(x.Message, Translation.Translator.XL2("ToDo"));
				}
			}
			tabControl1.SelectedIndex = 0;
		}
				

		/// <summary>
		/// Takes event-handler arguments but ignores them; OnLoad calls it with nulls.
		/// </summary>
		private void refreshTables(object sender, System.EventArgs args)
		{
			refreshPostedTable();
			refreshZappedTable();
		}


		/// <summary>
		/// Reloads the unposted model as well as the Posted and Zapped file lists.
		/// </summary>
		private void refreshAllTables(object sender, System.EventArgs args)
		{
			refreshUnpostedTable();
			refreshPostedTable();
			refreshZappedTable();
		}
		

		private void refreshUnpostedTable()
		{
			// Reloads the shared model, then repaints both grids that show it.
			breedingGridModel.refresh();
			gridUnpostedBreedings.Invalidate();
			gridBreedingInfo.Invalidate();
		}

		
		private void refreshPostedTable()
		{
			// Rebinds to a fresh file array each time. The posted click handler reads the array
			// again and indexes it by grid row, so the two reads must return files in the same
			// order.
			gridPostedBreedings.DataSource = BreedingSet.getPostedFiles();
			gridPostedBreedings.Invalidate();
		}


		private void refreshZappedTable()
		{
			// Works like refreshPostedTable, for the zapped files.
			gridZappedBreedings.DataSource = BreedingSet.getZappedFiles();
			gridZappedBreedings.Invalidate();
		}


                protected override void Dispose(bool disposing)
                {
                    // The cached child forms are released before the base form.
                    if (bpf != null) bpf.Dispose();
                    if (vcf != null) vcf.Dispose();
                    base.Dispose(disposing);
                }

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.buttonZap = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.buttonVK_BS = new System.Windows.Forms.Button();
			this.buttonVK_CLEAR = new System.Windows.Forms.Button();
			this.buttonVK_ENTER = new System.Windows.Forms.Button();
			this.buttonVK_DOT = new System.Windows.Forms.Button();
			this.buttonVK_00 = new System.Windows.Forms.Button();
			this.buttonVK_09 = new System.Windows.Forms.Button();
			this.buttonVK_08 = new System.Windows.Forms.Button();
			this.buttonVK_07 = new System.Windows.Forms.Button();
			this.buttonVK_06 = new System.Windows.Forms.Button();
			this.buttonVK_05 = new System.Windows.Forms.Button();
			this.buttonVK_04 = new System.Windows.Forms.Button();
			this.buttonVK_03 = new System.Windows.Forms.Button();
			this.buttonVK_02 = new System.Windows.Forms.Button();
			this.buttonVK_01 = new System.Windows.Forms.Button();
			this.buttonDirection = new System.Windows.Forms.Button();
			this.buttonPost = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageUnposted = new System.Windows.Forms.TabPage();
			this.tabPageInfo = new System.Windows.Forms.TabPage();
			this.gridBreedingInfo = new System.Windows.Forms.DataGrid();
			this.tabPagePosted = new System.Windows.Forms.TabPage();
			this.gridPostedBreedings = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.tabPageZapped = new System.Windows.Forms.TabPage();
			this.gridZappedBreedings = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle2 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.tabPageTodo = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxPens = new System.Windows.Forms.ComboBox();
			this.listBoxTodo = new System.Windows.Forms.ListBox();
			this.buttonFillSire = new System.Windows.Forms.Button();
			this.buttonFillCode = new System.Windows.Forms.Button();
			this.buttonViewCow = new System.Windows.Forms.Button();
			this.buttonRFID = new System.Windows.Forms.Button();
			this.checkBoxScreenCow = new System.Windows.Forms.CheckBox();
			this.checkBoxDisableEntry = new System.Windows.Forms.CheckBox();
			this.tabControl1.SuspendLayout();
			this.tabPageInfo.SuspendLayout();
			this.tabPagePosted.SuspendLayout();
			this.tabPageZapped.SuspendLayout();
			this.tabPageTodo.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonZap
			// 
			this.buttonZap.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonZap.Location = new System.Drawing.Point(158, 238);
			this.buttonZap.Name = "buttonZap";
			this.buttonZap.Size = new System.Drawing.Size(80, 15);
			this.buttonZap.TabIndex = 5;
			this.buttonZap.Text = "Zap";
			this.buttonZap.Click += new System.EventHandler(this.buttonZap_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.Location = new System.Drawing.Point(2, 274);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(58, 18);
			this.buttonExit.TabIndex = 6;
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// buttonVK_BS
			// 
			this.buttonVK_BS.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonVK_BS.Location = new System.Drawing.Point(199, 168);
			this.buttonVK_BS.Name = "buttonVK_BS";
			this.buttonVK_BS.Size = new System.Drawing.Size(39, 17);
			this.buttonVK_BS.TabIndex = 7;
			this.buttonVK_BS.Text = "DEL";
			this.buttonVK_BS.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_CLEAR
			// 
			this.buttonVK_CLEAR.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.buttonVK_CLEAR.Location = new System.Drawing.Point(158, 168);
			this.buttonVK_CLEAR.Name = "buttonVK_CLEAR";
			this.buttonVK_CLEAR.Size = new System.Drawing.Size(39, 17);
			this.buttonVK_CLEAR.TabIndex = 8;
			this.buttonVK_CLEAR.Text = "CLR";
			this.buttonVK_CLEAR.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_ENTER
			// 
			this.buttonVK_ENTER.Location = new System.Drawing.Point(106, 234);
			this.buttonVK_ENTER.Name = "buttonVK_ENTER";
			this.buttonVK_ENTER.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_ENTER.TabIndex = 9;
			this.buttonVK_ENTER.Text = "ENT";
			this.buttonVK_ENTER.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_DOT
			// 
			this.buttonVK_DOT.Location = new System.Drawing.Point(2, 234);
			this.buttonVK_DOT.Name = "buttonVK_DOT";
			this.buttonVK_DOT.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_DOT.TabIndex = 10;
			this.buttonVK_DOT.Text = ".";
			this.buttonVK_DOT.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_00
			// 
			this.buttonVK_00.Location = new System.Drawing.Point(54, 234);
			this.buttonVK_00.Name = "buttonVK_00";
			this.buttonVK_00.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_00.TabIndex = 11;
			this.buttonVK_00.Text = "0";
			this.buttonVK_00.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_09
			// 
			this.buttonVK_09.Location = new System.Drawing.Point(106, 168);
			this.buttonVK_09.Name = "buttonVK_09";
			this.buttonVK_09.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_09.TabIndex = 12;
			this.buttonVK_09.Text = "9";
			this.buttonVK_09.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_08
			// 
			this.buttonVK_08.Location = new System.Drawing.Point(54, 168);
			this.buttonVK_08.Name = "buttonVK_08";
			this.buttonVK_08.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_08.TabIndex = 13;
			this.buttonVK_08.Text = "8";
			this.buttonVK_08.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_07
			// 
			this.buttonVK_07.Location = new System.Drawing.Point(2, 168);
			this.buttonVK_07.Name = "buttonVK_07";
			this.buttonVK_07.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_07.TabIndex = 14;
			this.buttonVK_07.Text = "7";
			this.buttonVK_07.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_06
			// 
			this.buttonVK_06.Location = new System.Drawing.Point(106, 190);
			this.buttonVK_06.Name = "buttonVK_06";
			this.buttonVK_06.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_06.TabIndex = 15;
			this.buttonVK_06.Text = "6";
			this.buttonVK_06.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_05
			// 
			this.buttonVK_05.Location = new System.Drawing.Point(54, 190);
			this.buttonVK_05.Name = "buttonVK_05";
			this.buttonVK_05.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_05.TabIndex = 16;
			this.buttonVK_05.Text = "5";
			this.buttonVK_05.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_04
			// 
			this.buttonVK_04.Location = new System.Drawing.Point(2, 190);
			this.buttonVK_04.Name = "buttonVK_04";
			this.buttonVK_04.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_04.TabIndex = 17;
			this.buttonVK_04.Text = "4";
			this.buttonVK_04.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_03
			// 
			this.buttonVK_03.Location = new System.Drawing.Point(106, 212);
			this.buttonVK_03.Name = "buttonVK_03";
			this.buttonVK_03.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_03.TabIndex = 18;
			this.buttonVK_03.Text = "3";
			this.buttonVK_03.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_02
			// 
			this.buttonVK_02.Location = new System.Drawing.Point(54, 212);
			this.buttonVK_02.Name = "buttonVK_02";
			this.buttonVK_02.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_02.TabIndex = 19;
			this.buttonVK_02.Text = "2";
			this.buttonVK_02.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonVK_01
			// 
			this.buttonVK_01.Location = new System.Drawing.Point(2, 212);
			this.buttonVK_01.Name = "buttonVK_01";
			this.buttonVK_01.Size = new System.Drawing.Size(50, 20);
			this.buttonVK_01.TabIndex = 20;
			this.buttonVK_01.Text = "1";
			this.buttonVK_01.Click += new System.EventHandler(this.buttonVK_Click);
			// 
			// buttonDirection
			// 
			this.buttonDirection.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonDirection.Location = new System.Drawing.Point(158, 187);
			this.buttonDirection.Name = "buttonDirection";
			this.buttonDirection.Size = new System.Drawing.Size(80, 15);
			this.buttonDirection.TabIndex = 21;
			this.buttonDirection.Text = "Advance Down";
			this.buttonDirection.Click += new System.EventHandler(this.buttonDirection_Click);
			// 
			// buttonPost
			// 
			this.buttonPost.Location = new System.Drawing.Point(180, 274);
			this.buttonPost.Name = "buttonPost";
			this.buttonPost.Size = new System.Drawing.Size(58, 18);
			this.buttonPost.TabIndex = 22;
			this.buttonPost.Text = "Post";
			this.buttonPost.Click += new System.EventHandler(this.buttonPost_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPageUnposted);
			this.tabControl1.Controls.Add(this.tabPageInfo);
			this.tabControl1.Controls.Add(this.tabPagePosted);
			this.tabControl1.Controls.Add(this.tabPageZapped);
			this.tabControl1.Controls.Add(this.tabPageTodo);
			this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(240, 166);
			this.tabControl1.TabIndex = 4;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPageUnposted
			// 
			this.tabPageUnposted.Location = new System.Drawing.Point(0, 0);
			this.tabPageUnposted.Name = "tabPageUnposted";
			this.tabPageUnposted.Size = new System.Drawing.Size(240, 143);
			this.tabPageUnposted.Text = "Unposted";
			// 
			// tabPageInfo
			// 
			this.tabPageInfo.AutoScroll = true;
			this.tabPageInfo.Controls.Add(this.gridBreedingInfo);
			this.tabPageInfo.Location = new System.Drawing.Point(0, 0);
			this.tabPageInfo.Name = "tabPageInfo";
			this.tabPageInfo.Size = new System.Drawing.Size(240, 143);
			this.tabPageInfo.Text = "Info";
			// 
			// gridBreedingInfo
			// 
			this.gridBreedingInfo.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
			this.gridBreedingInfo.Location = new System.Drawing.Point(0, 0);
			this.gridBreedingInfo.Name = "gridBreedingInfo";
			this.gridBreedingInfo.Size = new System.Drawing.Size(240, 143);
			this.gridBreedingInfo.TabIndex = 0;
			// 
			// tabPagePosted
			// 
			this.tabPagePosted.Controls.Add(this.gridPostedBreedings);
			this.tabPagePosted.Location = new System.Drawing.Point(0, 0);
			this.tabPagePosted.Name = "tabPagePosted";
			this.tabPagePosted.Size = new System.Drawing.Size(240, 143);
			this.tabPagePosted.Text = "Posted";
			// 
			// gridPostedBreedings
			// 
			this.gridPostedBreedings.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
			this.gridPostedBreedings.Location = new System.Drawing.Point(0, 0);
			this.gridPostedBreedings.Name = "gridPostedBreedings";
			this.gridPostedBreedings.Size = new System.Drawing.Size(240, 143);
			this.gridPostedBreedings.TabIndex = 0;
			this.gridPostedBreedings.TableStyles.Add(this.dataGridTableStyle1);
			this.gridPostedBreedings.Click += new System.EventHandler(this.gridPostedBreedings_Click);
			// 
			// dataGridTableStyle1
			// 
			this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
			this.dataGridTableStyle1.MappingName = "FileInfo[]";
			// 
			// dataGridTextBoxColumn1
			// 
			this.dataGridTextBoxColumn1.Format = "";
			this.dataGridTextBoxColumn1.FormatInfo = null;
			this.dataGridTextBoxColumn1.HeaderText = "Name";
			this.dataGridTextBoxColumn1.MappingName = "Name";
			this.dataGridTextBoxColumn1.Width = 220;
			// 
			// tabPageZapped
			// 
			this.tabPageZapped.Controls.Add(this.gridZappedBreedings);
			this.tabPageZapped.Location = new System.Drawing.Point(0, 0);
			this.tabPageZapped.Name = "tabPageZapped";
			this.tabPageZapped.Size = new System.Drawing.Size(240, 143);
			this.tabPageZapped.Text = "Zapped";
			// 
			// gridZappedBreedings
			// 
			this.gridZappedBreedings.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
			this.gridZappedBreedings.Location = new System.Drawing.Point(0, 0);
			this.gridZappedBreedings.Name = "gridZappedBreedings";
			this.gridZappedBreedings.Size = new System.Drawing.Size(240, 143);
			this.gridZappedBreedings.TabIndex = 0;
			this.gridZappedBreedings.TableStyles.Add(this.dataGridTableStyle2);
			this.gridZappedBreedings.Click += new System.EventHandler(this.dataGridZap_Click);
			// 
			// dataGridTableStyle2
			// 
			this.dataGridTableStyle2.GridColumnStyles.Add(this.dataGridTextBoxColumn2);
			this.dataGridTableStyle2.MappingName = "FileInfo[]";
			// 
			// dataGridTextBoxColumn2
			// 
			this.dataGridTextBoxColumn2.Format = "";
			this.dataGridTextBoxColumn2.FormatInfo = null;
			this.dataGridTextBoxColumn2.HeaderText = "Name";
			this.dataGridTextBoxColumn2.MappingName = "Name";
			this.dataGridTextBoxColumn2.Width = 220;
			// 
			// tabPageTodo
			// 
			this.tabPageTodo.BackColor = System.Drawing.Color.SteelBlue;
			this.tabPageTodo.Controls.Add(this.label1);
			this.tabPageTodo.Controls.Add(this.comboBoxPens);
			this.tabPageTodo.Controls.Add(this.listBoxTodo);
			this.tabPageTodo.Location = new System.Drawing.Point(0, 0);
			this.tabPageTodo.Name = "tabPageTodo";
			this.tabPageTodo.Size = new System.Drawing.Size(240, 143);
			this.tabPageTodo.Text = "Todo";
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(130, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 20);
			this.label1.Text = "Pen";
			// 
			// comboBoxPens
			// 
			this.comboBoxPens.Location = new System.Drawing.Point(176, 4);
			this.comboBoxPens.Name = "comboBoxPens";
			this.comboBoxPens.Size = new System.Drawing.Size(60, 22);
			this.comboBoxPens.TabIndex = 1;
			this.comboBoxPens.SelectedIndexChanged += new System.EventHandler(this.comboBoxPens_SelectedIndexChanged);
			// 
			// listBoxTodo
			// 
			this.listBoxTodo.Location = new System.Drawing.Point(0, 28);
			this.listBoxTodo.Name = "listBoxTodo";
			this.listBoxTodo.Size = new System.Drawing.Size(240, 114);
			this.listBoxTodo.TabIndex = 2;
			// 
			// buttonFillSire
			// 
			this.buttonFillSire.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonFillSire.Location = new System.Drawing.Point(158, 204);
			this.buttonFillSire.Name = "buttonFillSire";
			this.buttonFillSire.Size = new System.Drawing.Size(80, 15);
			this.buttonFillSire.TabIndex = 3;
			this.buttonFillSire.Text = "Fill Sire";
			this.buttonFillSire.Click += new System.EventHandler(this.buttonFillSire_Click);
			// 
			// buttonFillCode
			// 
			this.buttonFillCode.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonFillCode.Location = new System.Drawing.Point(158, 221);
			this.buttonFillCode.Name = "buttonFillCode";
			this.buttonFillCode.Size = new System.Drawing.Size(80, 15);
			this.buttonFillCode.TabIndex = 2;
			this.buttonFillCode.Text = "Fill Code";
			this.buttonFillCode.Click += new System.EventHandler(this.buttonFillCode_Click);
			// 
			// buttonViewCow
			// 
			this.buttonViewCow.Location = new System.Drawing.Point(62, 274);
			this.buttonViewCow.Name = "buttonViewCow";
			this.buttonViewCow.Size = new System.Drawing.Size(58, 18);
			this.buttonViewCow.TabIndex = 1;
			this.buttonViewCow.Text = "View";
			this.buttonViewCow.Click += new System.EventHandler(this.buttonViewCow_Click);
			// 
			// buttonRFID
			// 
			this.buttonRFID.Location = new System.Drawing.Point(122, 274);
			this.buttonRFID.Name = "buttonRFID";
			this.buttonRFID.Size = new System.Drawing.Size(56, 18);
			this.buttonRFID.TabIndex = 0;
			this.buttonRFID.Text = "RFID";
			this.buttonRFID.Click += new System.EventHandler(this.buttonRFID_Click);
			// 
			// checkBoxScreenCow
			// 
			this.checkBoxScreenCow.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.checkBoxScreenCow.ForeColor = System.Drawing.Color.White;
			this.checkBoxScreenCow.Location = new System.Drawing.Point(130, 255);
			this.checkBoxScreenCow.Name = "checkBoxScreenCow";
			this.checkBoxScreenCow.Size = new System.Drawing.Size(100, 18);
			this.checkBoxScreenCow.TabIndex = 23;
			this.checkBoxScreenCow.Text = "Screen Cow";
			this.checkBoxScreenCow.CheckStateChanged += new System.EventHandler(this.checkBoxScreenCow_CheckStateChanged);
			// 
			// checkBoxDisableEntry
			// 
			this.checkBoxDisableEntry.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.checkBoxDisableEntry.ForeColor = System.Drawing.Color.White;
			this.checkBoxDisableEntry.Location = new System.Drawing.Point(20, 255);
			this.checkBoxDisableEntry.Name = "checkBoxDisableEntry";
			this.checkBoxDisableEntry.Size = new System.Drawing.Size(100, 18);
			this.checkBoxDisableEntry.TabIndex = 24;
			this.checkBoxDisableEntry.Text = "Disable Entry";
			this.checkBoxDisableEntry.CheckStateChanged += new System.EventHandler(this.checkBoxDisableEntry_CheckStateChanged);
			// 
			// BreedingGridForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.SteelBlue;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			// Mono draws no caption on a 20-pixel button in its larger default font.
			this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.Controls.Add(this.buttonRFID);
			this.Controls.Add(this.buttonViewCow);
			this.Controls.Add(this.buttonFillCode);
			this.Controls.Add(this.buttonFillSire);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.buttonZap);
			this.Controls.Add(this.buttonExit);
			this.Controls.Add(this.buttonVK_BS);
			this.Controls.Add(this.buttonVK_CLEAR);
			this.Controls.Add(this.buttonVK_ENTER);
			this.Controls.Add(this.buttonVK_DOT);
			this.Controls.Add(this.buttonVK_00);
			this.Controls.Add(this.buttonVK_09);
			this.Controls.Add(this.buttonVK_08);
			this.Controls.Add(this.buttonVK_07);
			this.Controls.Add(this.buttonVK_06);
			this.Controls.Add(this.buttonVK_05);
			this.Controls.Add(this.buttonVK_04);
			this.Controls.Add(this.buttonVK_03);
			this.Controls.Add(this.buttonVK_02);
			this.Controls.Add(this.buttonVK_01);
			this.Controls.Add(this.buttonDirection);
			this.Controls.Add(this.buttonPost);
			this.Controls.Add(this.checkBoxScreenCow);
			this.Controls.Add(this.checkBoxDisableEntry);
			this.MinimizeBox = false;
			this.Name = "BreedingGridForm";
			this.Text = "Breeding Grid";
			this.tabControl1.ResumeLayout(false);
			this.tabPageInfo.ResumeLayout(false);
			this.tabPagePosted.ResumeLayout(false);
			this.tabPageZapped.ResumeLayout(false);
			this.tabPageTodo.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Calls the keypad handler with no sender. That focuses the grid only when the Unposted
		/// tab is selected, and passes a null key event to handleKeyPress.
		/// </summary>
		private void focusBredGrid()
		{
			buttonVK_Click(null, null);
		}
		


		private void buttonSetup_Click(object sender, System.EventArgs e)
		{
			return;
		}
		

		// construct a KeyPressEvent
		private System.Windows.Forms.KeyPressEventArgs getKeyPressEvent(object sender)
		{
			// A null sender means a refocus request, not a key.
			if(sender == null)	{
				return null;
			}
			
			// The first character of the caption is the key: digits and "." pass as they are,
			// "CLR" sends 'C', "DEL" becomes backspace and "ENT" becomes carriage return.
			char c = ((Button)sender).Text[0];
		
			if(c == 'E')	{
				c = '\r';
			}
			else if(c == 'D')	{
				c = '\b';
			}
					
			System.Windows.Forms.KeyPressEventArgs kparg = new System.Windows.Forms.KeyPressEventArgs(c);				
							
			return kparg;
		}
		

        private void buttonVK_Click(object sender, System.EventArgs e)
		{
			// Keys reach the grid only while the Unposted tab is selected; on other tabs the
			// keypad does nothing.
			System.Windows.Forms.TabPage tp = this.tabControl1.TabPages[this.tabControl1.SelectedIndex];
			if(tp != null && tp.Equals(this.tabPageUnposted))	{						
				this.gridUnpostedBreedings.Focus();					
				gridUnpostedBreedings.handleKeyPress(sender, getKeyPressEvent(sender));
			}			
		}
		
		
		private void buttonDirection_Click(object sender, System.EventArgs e)
		{			
			// The mode steps through the enum in declaration order, and IdSireBcTc wraps back to
			// Dn.
			if(gridUnpostedBreedings.mode.Equals(BreedingGrid.autoAdvanceMode.IdSireBcTc))	{
				gridUnpostedBreedings.mode = BreedingGrid.autoAdvanceMode.Dn;
			}
			else	{
				gridUnpostedBreedings.mode++;		
			}

			switch(gridUnpostedBreedings.mode)	{
				case BreedingGrid.autoAdvanceMode.Up:
					buttonDirection.Text=Translation.Translator.XL2("Advance Up"); 
					break;
				case BreedingGrid.autoAdvanceMode.Dn:
					buttonDirection.Text=Translation.Translator.XL2("Advance Down"); 
					break;
				case BreedingGrid.autoAdvanceMode.IdSire:
					buttonDirection.Text=Translation.Translator.XL2("Advance Id-Sire"); 
					break;
				case BreedingGrid.autoAdvanceMode.IdSireBcTc:
					buttonDirection.Text=Translation.Translator.XL2("Id>Sire>BC>TC"); 
					break;
			}
			// Gives focus back to the grid after the caption changes.
			buttonVK_Click(null, null);
		}
		
				
		private void buttonPost_Click(object sender, System.EventArgs e)
		{
			// The set is saved before it is validated, so a rejected post still keeps the current
			// edits on disk.
			breedingGridModel.persist();
						
			if(!breedingGridModel.validateReadyToPost()) {
				string incompleteDataMessageBoxTxt = Translation.Translator.XL2("Please verify that you have entered a sire for every bred cow.");
				MessageBox.Show(Translation.Translator.XL2("Your data is incomplete!")+"\n\n"+incompleteDataMessageBoxTxt,					
					Translation.Translator.XL2("Post Breedings"),
					MessageBoxButtons.OK,					
					MessageBoxIcon.Warning,
					MessageBoxDefaultButton.Button1);					
				return;
			}
					
			// The technician picker in the post dialog is enabled only when the model reports that
			// technicians are needed.
			bool needsTech = breedingGridModel.needsTechnicians();
	
			if(bpf == null)	{
				bpf = new BreedingPostForm(herd);
			}

			bpf.setSelectTechEnabled(needsTech);
			// The dialog is reused, so the flag is reset to true before every showing. The dialog
			// must clear it for the post to continue.
			bpf.canceled = true;
			bpf.ShowDialog();
			bool canceled = bpf.canceled;

			string technician = bpf.Technician;
			DateTime breedingDate = bpf.BredDate;
			
			if(canceled)
			{
				return;
			}
			
			// Technician and date are written into every record of the model before the grid posts
			// it.
			breedingGridModel.fillTechnician(technician);
			breedingGridModel.fillBreedingDate(breedingDate);

            gridUnpostedBreedings.post();
			focusBredGrid();
		}


		private void gridPostedBreedings_Click(object sender, System.EventArgs e)
		{
			try	{
				// The clicked row indexes a freshly read posted-file array. Any exception,
				// including an index out of range, is swallowed and the grid is refocused.
				int rownum = this.gridPostedBreedings.CurrentCell.RowNumber;
				
				FileInfo[] files = BreedingSet.getPostedFiles();
				
				FileInfo fi = files[rownum];
							
				BreedingSet bs = new BreedingSet(fi.FullName);
				
				BreedingGridModel bgm = new BreedingGridModel();
				int size = bs.ids.Count;
				// The model is sized to the set's id count before the set is inserted.
				bgm.setDimensions(size);
				
				bgm.insertSet(bs);
				
				BreedingSetViewForm setForm = new BreedingSetViewForm(true, Translation.Translator.XL2("Edit Breedings"), herd.overhead.bredcodeList);
				setForm.breedingGridModel = bgm;
				
				setForm.ShowDialog();
				
				// The set is rebuilt from the model after the dialog closes and written back under
				// the file name alone, even when it is zapped next.
				BreedingSet editedSet = new BreedingSet(bgm);
				bool zap = setForm.zap;
				
				setForm.Dispose();
				
				editedSet.writeSet(fi.Name);
				
				if(zap)
				{
					// Zapping moves the set off the Posted list, so both lists are reloaded.
					bs.zap(fi);
					refreshZappedTable();
					refreshPostedTable();
				}
			}
			catch (Exception)	{
			}
			focusBredGrid();
		}
		
		
		private void dataGridZap_Click(object sender, System.EventArgs e)
		{
			try	{
				// Same row-to-file lookup as on the Posted tab, using the zapped files.
				int rownum = this.gridZappedBreedings.CurrentCell.RowNumber;
				
				FileInfo[] files = BreedingSet.getZappedFiles();
				FileInfo fi = files[rownum];
				
				string fileName = fi.FullName;
				
				BreedingSet bs = new BreedingSet(fileName);
				
				BreedingGridModel bgm = new BreedingGridModel();
				int size = bs.ids.Count;
				bgm.setDimensions(size);
				
				bgm.insertSet(bs);
				
				BreedingSetViewForm setForm = new BreedingSetViewForm(false, Translation.Translator.XL2("View Breedings"), herd.overhead.bredcodeList);
				setForm.breedingGridModel = bgm;
				
				setForm.ShowDialog();
				
				bool unzap = setForm.unzap;
				bool delete = setForm.delete;
				setForm.Dispose();
				
				if(unzap)
				{
					// Restoring a set first calls zap on the current unposted model, then calls
					// unzap with the chosen file.
					breedingGridModel.zap();
					breedingGridModel.unzap(fi);
					refreshZappedTable();
				}
			
				if(delete)
				{
					// The file is deleted first, then the set's own Delete is called.
					fi.Delete();
					bs.Delete();
					refreshZappedTable();
				}
			}
			catch (Exception)	{
				
			}
			
			focusBredGrid();		
		}
		
				
		private void tabControl1_FocusChanged(object sender, System.EventArgs e)
		{
			// No tab is selected, so there is no page to check.
			if(this.tabControl1.SelectedIndex < 0)	{
				return;
			}
			
			System.Windows.Forms.TabPage tp = this.tabControl1.TabPages[this.tabControl1.SelectedIndex];
			if(tp != null && tp.Equals(this.tabPageUnposted))	{
				// The editing cell is restored if there is one; otherwise a home cell is chosen.
				if(!gridUnpostedBreedings.selectEditingCell()) 
				{
					// changing from posted/zapped to Unposted move will cause this
					gridUnpostedBreedings.selectHomeCellIfNoneSelected();
				}
				gridUnpostedBreedings.Focus();
			}	
		}

		
		private void tabControl1_SelectedIndexChanged( object sender, System.EventArgs e)
		{
			try	{
				this.tabControl1_FocusChanged(sender, e);
				// The unposted set is saved on every tab change. Any error from refocusing or
				// saving is shown in a message box.
				this.breedingGridModel.persist();
			}
			catch(Exception exe)	{
				MessageBox.Show(exe.Message, "Exception");
			}
		}

		public void setPlayCowFoundSound(bool playSound) 
		{
			this.playCowFoundSound = playSound;
		}
		
		private void disableGUI(object sender, System.EventArgs args)
		{
			this.setGUIState(false);
		}
			
		
		private void enableGUI(object sender, System.EventArgs args)
		{
			this.setGUIState(true);
		}

		/// <summary>
		/// Used by zapUnposted to block input while it runs. The fill, view and RFID buttons and
		/// both check boxes are not changed here.
		/// </summary>
		private void setGUIState(bool enabled)
		{
			// frontend
			this.buttonDirection.Enabled = enabled;
			this.buttonZap.Enabled = enabled;
			this.buttonPost.Enabled = enabled;
			this.buttonExit.Enabled = enabled;
			
			// keypad
			this.buttonVK_00.Enabled = enabled;
			this.buttonVK_01.Enabled = enabled;
			this.buttonVK_02.Enabled = enabled;
			this.buttonVK_03.Enabled = enabled;
			this.buttonVK_04.Enabled = enabled;
			this.buttonVK_05.Enabled = enabled;
			this.buttonVK_06.Enabled = enabled;
			this.buttonVK_07.Enabled = enabled;
			this.buttonVK_08.Enabled = enabled;
			this.buttonVK_09.Enabled = enabled;
			this.buttonVK_BS.Enabled = enabled;
			this.buttonVK_CLEAR.Enabled = enabled;
			this.buttonVK_DOT.Enabled = enabled;
			this.buttonVK_ENTER.Enabled = enabled;
							
			this.tabControl1.Enabled = enabled;
			this.gridUnpostedBreedings.Enabled = enabled;
			this.gridZappedBreedings.Enabled = enabled;
			this.gridPostedBreedings.Enabled = enabled;		
		}
		
			
		private void zapUnposted()
		{
			// block the gui so no clicks or keystokes queue up in the meantime			
			this.Invoke(new EventHandler(this.disableGUI));
			breedingGridModel.zap();  
			breedingGridModel.Clear();
			breedingGridModel.persist();
			this.Invoke(new EventHandler(this.zapgui));
			refreshZappedTable();
			this.Invoke(new EventHandler(this.enableGUI));
			focusBredGrid();		
		}


		// because the disableGUI should block us from calling this directly..
		private void zapgui(object sender, System.EventArgs args)		
		{					
			System.Windows.Forms.TabPage tp = this.tabControl1.TabPages[this.tabControl1.SelectedIndex];
			if(tp != null && tp.Equals(this.tabPageUnposted))	{
				gridUnpostedBreedings.selectHomeCell();
			}
			this.gridUnpostedBreedings.Invalidate();
		}
		
		

		/// <summary>
		/// Holds the herd used by posting, the set views, Fill Code, View and the pen combo.
		/// </summary>
		public Herd Herd 
		{
			get {return herd;}
			set 
			{
				herd = value;
			}
		}

		public void processScan(string shortId, string scMethod)
		{
		  // do not process the following RFIDs
		  // TT 18680
		  if(checkBoxDisableEntry.Checked)	{
			return;
		  }		  
		  else {
			  // A non-numeric id such as "12A" throws here, before the scan is logged.
			  int id = System.Int32.Parse(shortId);
			  
			  // this.herd.logCow picks up Rfids for a logging file
			  this.herd.logCow(scMethod, id);
			  if(playCowFoundSound && "R".Equals(scMethod)) 
			    Sound.Sounds.PlayIfPresent("CowFound");
			  // The scan is logged and the sound played before the grid handles the scan itself.
			  gridUnpostedBreedings.processScan(shortId, scMethod);
		  }
		}
			

		#region TodoList facilities

		/// <summary>
		/// Mark a Todo list cow as done or not.
		/// </summary>
		public void markTodo(int id, string scMethod, bool isDone) {
			// Ids of zero or less are ignored. Nothing happens when no list file was loaded or the
			// cow is not in the pen tree.
			if (id <= 0)
				return;

			if (penTree != null) {
				ListCow lc = penTree.getListCow(id);

				if (lc != null) {
					lc.markAsDone(isDone);
						
					// The saved flag is read back from the cow after markAsDone, not taken from
					// the argument.
					persistCowSelection(id, scMethod, lc.Done);
					
					refreshTodoList();
				}
			}
		}
		

		private void persistCowSelection(object cowID, string scMethod, bool done)
		{
			// Keep this field order. OnLoad reads the id from index 0 and the done flag from
			// index 4 when replaying.
			System.Collections.ArrayList selection = new System.Collections.ArrayList();
			selection.Add(cowID);
			selection.Add(System.DateTime.Now);	  
			// The pen comes from the pen tree's herd at the time of the selection.
			selection.Add(penTree.herd.currentPen);
			selection.Add(scMethod);
			selection.Add(done);
			// The selection is appended to the list file, and the same selection and file name are
			// then passed to Archive.updateCowCardFile.
			Nwc.XmlRpc.ObjectSerializer.xmlEnvelopeAppend(selection, breedingListFileName);				
			Archive.updateCowCardFile(selection, breedingListFileName);			
		}


		private string breedingListFileName;
		private PenTree penTree;

		#endregion
		
		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
			return;
		}

		private void buttonZap_Click(object sender, System.EventArgs e)
		{
			// The default button is No. The Unposted grid is refocused after either answer.
			if(DialogResult.Yes.Equals(MessageBox.Show(Translation.Translator.XL2("Are you sure you want to zap the unposted breedings?"),Translation.Translator.XL2("Zap Breedings"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)))
			{
				this.zapUnposted();
			}
			tabControl1_FocusChanged(sender, e);
		}

		/// <summary>
		/// The sender is the column's text box, which is hidden each time its visibility changes.
		/// </summary>
		private void hideCellEditor(object sender, System.EventArgs e)
		{
			((Control)sender).Visible = false;
		}

		private void menuItemInsert_Click(object sender, System.EventArgs e)
		{
			// The row is inserted or deleted in the grid, then the set is saved.
			gridUnpostedBreedings.insert();
			breedingGridModel.persist();
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			gridUnpostedBreedings.delete();
			breedingGridModel.persist();
		}

		private void buttonFillSire_Click(object sender, System.EventArgs e)
		{
			// A new picker is created on each click, with the same sire lists the grid uses.
			InitSireIDForm sireForm = new InitSireIDForm();
			sireForm.SiresQuickList = this.siresQuickList;
			sireForm.SortedSireList = this.sortedSireList;
			
			sireForm.ShowDialog();
			bool canceled = sireForm.canceled;
			string id = sireForm.getId();
			sireForm.Dispose();
			
			if(!canceled)
			{
				// Runs only when the picker was not canceled; the model is filled with the chosen
				// sire and saved.
				breedingGridModel.fillSire(id);
				breedingGridModel.persist();
			}
			
			focusBredGrid();
		}
		
		private void buttonFillCode_Click(object sender, System.EventArgs e)
		{
			// The code list comes from the herd overhead. On cancel, the method returns before
			// refocusing the grid.
			BreedingCodesForm bcf = new BreedingCodesForm(herd.overhead.bredcodeList);
			bcf.ShowDialog();
			string breedingCode = bcf.getBreedingCode();
			
			bool canceled = bcf.canceled;
			bcf.Dispose();
			
			if(canceled)
			{
				return;
			}
			else
			{
				breedingGridModel.fillBreedingCode(breedingCode);
				breedingGridModel.persist();
			}
			
			focusBredGrid();
		}

		private void buttonViewCow_Click(object sender, System.EventArgs e)
		{
			// Shows the selected cow in plain view mode, with only an Exit button.
			this.buttonViewCow_Click(this.gridUnpostedBreedings.SelectedCow(), false);
		}

		private bool buttonViewCow_Click(CowRecord cow, bool screenCow)
		{
			// The view form is created before the null check, so it exists even when no cow is
			// selected.
			if(vcf == null)
			{
				vcf = new ViewCowForm();
			}
			
			if(cow == null) 	{
				return false;
			}
			
			cow.load();

			vcf.setCow(cow, herd.overhead.entryEventsList);
			vcf.ScreenCow = screenCow;
			
			if(screenCow)
			{
				// In screening mode, the two buttons ask whether to breed the cow. The answer is
				// returned as AcceptableCow once the dialog closes.
				vcf.setButtonsText(Translation.Translator.XL2("Don't Breed"), Translation.Translator.XL2("Breed"));
			}
			else
			{
				vcf.setButtonsText(Translation.Translator.XL2("Exit"), "");
			}
			vcf.ShowDialog();
			
			focusBredGrid();
			return vcf.AcceptableCow;
		}

		private void buttonRFID_Click(object sender, System.EventArgs e)
		{
			try	{			
				// Any failure to turn on RFID is shown as a translated warning, and the grid is
				// refocused either way.
				MainForm.instance.getCowCard().enableRFID();
			}
			catch(Exception x)	{
				Translation.MsgBox.Show(Translation.Translator.XL2(x.Message), Translation.Translator.XL2("Warning"));
			}
			focusBredGrid();				
		}

		private void checkBoxDisableEntry_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Every entry control is turned off except Exit and this check box. The grid's
			// EntryDisabled flag is set as well, and processScan checks the same box.
			bool enabled = !checkBoxDisableEntry.Checked;
			buttonDirection.Enabled = !checkBoxDisableEntry.Checked;
			
			buttonFillCode.Enabled = !checkBoxDisableEntry.Checked;
			buttonFillSire.Enabled = !checkBoxDisableEntry.Checked;
			buttonPost.Enabled = !checkBoxDisableEntry.Checked;
			buttonRFID.Enabled = !checkBoxDisableEntry.Checked;
			buttonViewCow.Enabled = !checkBoxDisableEntry.Checked;
			
			
			buttonVK_00.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_01.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_02.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_03.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_04.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_05.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_06.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_07.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_08.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_09.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_BS.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_CLEAR.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_DOT.Enabled = !checkBoxDisableEntry.Checked;
			buttonVK_ENTER.Enabled = !checkBoxDisableEntry.Checked;
			
			buttonZap.Enabled = !checkBoxDisableEntry.Checked;
			checkBoxScreenCow.Enabled = !checkBoxDisableEntry.Checked;
									
			this.gridUnpostedBreedings.EntryDisabled=this.checkBoxDisableEntry.Checked;
		}

		private void checkBoxScreenCow_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Screening mode is handed straight to the grid.
			this.gridUnpostedBreedings.ScreenCow = checkBoxScreenCow.Checked;
		}

		private void comboBoxPens_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try	{
				if(this.comboBoxPens.SelectedIndex != -1)	{
					// An empty item is ignored. Any other item sets the herd's current pen, where
					// "ALL" maps to -1, and rebuilds the list.
					if(this.comboBoxPens.SelectedItem.Equals(""))	{					
						return;
					}					
					this.herd.currentPen = getPenForItem(this.comboBoxPens.SelectedItem.ToString());			
					this.refreshTodoList();					
				}
			}
			catch(Exception x)	{
				Translation.MsgBox.Show(x.Message, Translation.Translator.XL2("Warning"));
			}		
		}
				
		/// <summary>
		/// "ALL" maps to -1 and any other text is parsed, so "3" gives 3. Text that is not a number
		/// throws, and the combo handler shows that as a warning.
		/// </summary>
		private int getPenForItem(string item)
		{
			if(item.Equals("ALL"))	{
				return -1;
			}
			return Int32.Parse(item);
		}
		
		/// <summary>
		/// The inverse of getPenForItem: -1 gives "ALL" and 3 gives "3".
		/// </summary>
		private string getItemForPen(int pen)
		{
			if(pen.Equals(-1))	{
				return "ALL";
			}
			return pen.ToString();
		}
		private void refreshTodoList()
		{
			// Index 0 is never left selected and is moved to index 1. Changing the selection
			// raises comboBoxPens_SelectedIndexChanged, which calls this method again.
			if(this.comboBoxPens.SelectedIndex==0)	{
				this.comboBoxPens.SelectedIndex = 1;
			}

            // The combo is kept in step with the current pen of the main form's herd.
            if(!getItemForPen(MainForm.instance.cowCard.herd.currentPen).Equals(this.comboBoxPens.SelectedItem))	{
				this.comboBoxPens.SelectedItem = getItemForPen(MainForm.instance.cowCard.herd.currentPen);
			}

			Object selectedPen = this.comboBoxPens.SelectedItem;

			PenTable currSelection;
			// penIndex is keyed by the string "ALL" or by the pen number as an int, so the
			// selected text is parsed before the lookup.
			if(selectedPen.Equals("ALL"))	{
				currSelection = (PenTable)this.penTree.penIndex[selectedPen];
			}
			else	{
				currSelection = (PenTable)this.penTree.penIndex[Int32.Parse(selectedPen.ToString())];
			}
			
			CowList todoList = new CowList(penTree);
			IEnumerator ie = currSelection.Values.GetEnumerator();
			while(ie.MoveNext())	{
				ListCow lc = (ListCow)ie.Current;
				if(!lc.Done)	{
					todoList.Add(lc);
			}
			}
			this.listBoxTodo.DataSource = todoList;
			this.tabPageTodo.Text = Translation.Translator.XL2("ToDo") + " ("+todoList.Count+')'; 				
		}
	}
}
