/*
 * A Windows Forms dialog for walking the file system as a tree and picking a file. The tree starts
 * with a single root node "\" and loads one level of children when a folder node with no children
 * is selected. Selecting a node sets the selected path from the node's full path. Picking an image
 * of at most 204800 bytes also shows a 48×48 preview under the tree. Files whose extension occurs
 * in the configured forbidden list, or VOL or HIF, are hidden, as are files with certain exact
 * attribute values. FilterImage narrows the listed files to image extensions. OK ends the dialog
 * only for a file within the size limit.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Zenmevio.Client.Mobile.Utility.StringTable;

namespace Zenmevio.Client.Mobile.Utility.FolderBrowser
{
	public class FolderBrowser : System.Windows.Forms.Form
	{
		/// <summary>
		/// 是否筛选只能上传的图片类型
		/// </summary>
		private bool filterImage;
		/// <summary>
		/// Changing the value rebuilds the whole tree from scratch. Setting the same value again
		/// does nothing.
		/// </summary>
		public bool FilterImage
		{
			get
			{
				return this.filterImage;
			}
			set
			{
				if(this.filterImage !=value)
				{
					this.filterImage = value;
					this.InitTreeView();
				}
				this.filterImage = value;
			}
		}

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miSelect;
		private System.Windows.Forms.MenuItem miClose;
		private System.Windows.Forms.TreeView tvFolder;
		private System.Windows.Forms.ImageList imageList1;
		/// <summary>
		/// Semicolon-joined upper-case extensions. A suffix counts as forbidden when it occurs
		/// anywhere in this string.
		/// </summary>
		private string ForbiddenFileType;
		private System.Windows.Forms.PictureBox preview;
		/// <summary>
		/// An empty value means the root directory.
		/// </summary>
		private string _selectPath = "";
		public FolderBrowser()
		{
			InitializeComponent();
			// Upper-cased so it can be compared against suffixes that are upper-cased too.
			this.ForbiddenFileType = ToolsUtility._systemConfig.Parameters.forbidden_share_content_type.ToUpper() ;
			/*
			 * VOL文件为Bluetooth文件是系统BT目录的文件，为系统隐藏的文件，
			 * 代码中使用遍历读取显示所有文件方式得到该文件。故去掉。
			 * HIF文件无法读取文件信息应该是不支持打开文件，故去掉-于2006-01-18
			 * */
			this.ForbiddenFileType += ";VOL;HIF" ;
			// SelectPath is still "" here, so the first listing is the root directory.
			InitTreeView();
			this.tvFolder.Location = new Point(0,0);
			this.tvFolder.Size = this.Size;
			// Created in code rather than in InitializeComponent, and kept hidden until an image
			// is selected.
			preview = new PictureBox();
			preview.Parent = this;
			preview.Visible = false;
			preview.Size = new Size(48,48);
			this.Text = StringTable.StringTable.Windows_Form_Title + StringTable.StringTable.FolderBrowser.Title;
			this.miSelect.Text = StringTable.StringTable.DialogButton.OK;
			this.miClose.Text = StringTable.StringTable.DialogButton.Cancel;
		}

		public string SelectPath
		{
			get
			{
				return _selectPath;
			}
			set
			{
				_selectPath = value;
			}
		}
		/// <summary>
		/// Throws if no node is selected. It keeps the root node's text, so a file under \Windows
		/// reads \\Windows\a.jpg, unlike SelectPath.
		/// </summary>
		public string SelectFile
		{
			get
			{
				return tvFolder.SelectedNode.FullPath;
			}
		}

		/// <summary>
		/// 初始化树形目录选择
		/// </summary>
		public void InitTreeView()
		{
			// FullPath joins node texts with this separator, and AfterSelect depends on it to
			// rebuild paths.
			tvFolder.PathSeparator="\\";
			tvFolder.Nodes.Clear();

			// AddRoot must run first so that Nodes[0] exists. Its children are then read from
			// SelectPath.
			AddRoot();
			AddChildNode(tvFolder.Nodes[0]);
			tvFolder.Nodes[0].Expand();
		}
		/// <summary>
		/// 创建根目录
		/// </summary>
		private void AddRoot()
		{
			// Begin/EndUpdate suppress repainting while nodes are added.
			tvFolder.BeginUpdate();
			TreeNode aNode = this.tvFolder.Nodes.Add("\\");   
			aNode.ImageIndex=0; 
			aNode.SelectedImageIndex = 0;
			// Tag "0" marks a folder, so selecting it can load its children. Tag "1" marks a file.
			aNode.Tag="0";
			tvFolder.EndUpdate();
		}
		/// <summary>
		/// 加载当前路径下的子目录和文件
		/// </summary>
		/// <param name="rootNode">父节点</param>
		private void AddChildNode(TreeNode rootNode)
		{
			tvFolder.BeginUpdate();
			string currentPath = "\\";
			// Children always come from SelectPath, not from the node passed in, so SelectPath
			// must match that node before the call.
			// The root is the platform's own: "\" on the device, "/" under Mono on Linux.
			if (this.SelectPath == "")
				currentPath = Path.DirectorySeparatorChar.ToString();
			else
				currentPath = this.SelectPath;

			//目录
			if (!Directory.Exists(currentPath)) { tvFolder.EndUpdate();return;}

			// Reached only when the directory exists; a missing path leaves the node's old
			// children untouched.
			rootNode.Nodes.Clear();
			string[] dirs = Directory.GetDirectories(currentPath);

			// All entries share one parent, so sorting full paths orders them by name.
			Array.Sort(dirs);
			foreach(string s in dirs)
			{
				TreeNode aNode = new TreeNode();
				// Keeps only the last part of the path (the platform's separator), so
				// "\Windows\Start Menu" becomes "Start Menu".
				aNode.Text = Path.GetFileName(s);
				// Folder icons are image 1 normally and 2 when selected.
				aNode.ImageIndex=1;
				aNode.SelectedImageIndex = 2;
				aNode.Tag="0";
				rootNode.Nodes.Add(aNode);
			}
			string[] files = Directory.GetFiles(currentPath);
			Array.Sort(files);
			foreach (string s in files)
			{
				//判断是否符合要求
				TreeNode aNode = new TreeNode();
				aNode.Text = Path.GetFileName(s);
				// Marks a file, which is the only kind miSelect_Click accepts.
				aNode.Tag = "1";
				aNode.ImageIndex=4;
				aNode.SelectedImageIndex = 3;
				/*
				 * 下面几种文件类型是系统定义的，该版本系统都不支持这些文件上传，
				 * 并且其中的HIF文件是无法读取文件属性的系统不支持打开代码会报错，
				 * 并且中并没有相应的属性故选择过滤掉不予显示
				 * 并在js中也没有相关的定义类型的函数
				 * */
				string suffix = aNode.Text.Substring(aNode.Text.LastIndexOf(".")+1).ToUpper();
				// Example: "photo.jpg" gives "JPG". A name without a dot gives the whole
				// upper-cased name, because LastIndexOf returns -1.
				if(this.ForbiddenFileType.IndexOf(suffix)>-1)
				{
					continue ;
				}


				System.IO.FileInfo fileinfo = new FileInfo(s);
				// These are equality tests, not flag tests. A file is skipped only when its whole
				// attribute value equals one of these values.
				if(fileinfo.Attributes == FileAttributes.Device ||
					(int)fileinfo.Attributes == 8192 ||
					(int)fileinfo.Attributes == 4096 ||
					(int)fileinfo.Attributes == 1024 ||
					fileinfo.Attributes == FileAttributes.Temporary ||
					(int)fileinfo.Attributes == 0x100)
				{
					continue;
				}

				// With FilterImage set, only BMP, JPG, JPEG, GIF and PNG files are listed, in any
				// letter case.
				if(!this.FilterImage)
					rootNode.Nodes.Add(aNode);
				else
					if(suffix=="BMP" || suffix=="JPG" || suffix=="JPEG" || suffix=="GIF" || suffix=="PNG")
					rootNode.Nodes.Add(aNode);
			}
			tvFolder.EndUpdate();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderBrowser));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miSelect = new System.Windows.Forms.MenuItem();
			this.miClose = new System.Windows.Forms.MenuItem();
			this.tvFolder = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.miSelect);
			this.mainMenu1.MenuItems.Add(this.miClose);
			// 
			// miSelect
			// 
			this.miSelect.Text = "确定";
			this.miSelect.Click += new System.EventHandler(this.miSelect_Click);
			// 
			// miClose
			// 
			this.miClose.Text = "取消";
			this.miClose.Click += new System.EventHandler(this.miClose_Click);
			// 
			// tvFolder
			// 
			this.tvFolder.ImageIndex = 0;
			this.tvFolder.ImageList = this.imageList1;
			this.tvFolder.Indent = 20;
			this.tvFolder.Location = new System.Drawing.Point(0, 0);
			this.tvFolder.SelectedImageIndex = 0;
			this.tvFolder.Size = new System.Drawing.Size(176, 180);
			this.tvFolder.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFolder_AfterSelect);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(12, 12);
			this.imageList1.Images.Clear();
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			// 
			// FolderBrowser
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.ControlBox = false;
			this.Controls.Add(this.tvFolder);
			this.Menu = this.mainMenu1;

		}
		#endregion

		/// <summary>
		/// Updates _selectPath, shows or hides the preview, and loads the selected folder's
		/// children.
		/// </summary>
		private void tvFolder_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// A node named Bluetooth, in any case, is ignored entirely: no path update and no
			// child loading.
			if (e.Node.Text.ToUpper() == "BLUETOOTH")
				return;
			if (tvFolder.SelectedNode.FullPath == "" || tvFolder.SelectedNode.FullPath == "\\")
				this._selectPath = @"\";
			else
			{
				// Example: FullPath "\\Windows\a.jpg" becomes "\Windows\a.jpg".
				string rootpath = tvFolder.SelectedNode.FullPath;
				// Drops the root's backslash; the separator after it stays as the single leading
				// backslash, so the path is absolute.
				this._selectPath = rootpath.Substring(1,rootpath.Length-1);
				string suffix = e.Node.Text.Substring(e.Node.Text.LastIndexOf(".")+1).ToUpper();
				if(suffix=="BMP" || suffix=="JPG" || suffix=="JPEG" || suffix=="GIF" || suffix=="PNG")
				{
					//判断是否符合要求
					FileInfo fileinfo = new FileInfo(this._selectPath);
					// 204800 bytes is 200 × 1024, the same limit miSelect_Click enforces.
					if(fileinfo.Length <= 204800)
					{
						// The tree shrinks by 50 px, and the preview is centred horizontally 2 px
						// below it.
						this.tvFolder.Size = new Size(this.Size.Width,this.Height-50);
						this.preview.Location = new Point((this.Size.Width-this.preview.Width)/2,this.tvFolder.Size.Height+2);
						this.preview.Visible = true;
						this.preview.SizeMode = PictureBoxSizeMode.StretchImage;
						try
						{
							this.preview.Image = new Bitmap(new MemoryStream(File.ReadAllBytes(this._selectPath)));
							this.preview.Invalidate();
						}
						catch(System.ArgumentException ex)
						{
							// Undecodable or too large image data restores the full-height tree
							// and moves the preview off screen.
							this.tvFolder.Size = this.Size;
							this.preview.Location = new Point(-100,-100);
							this.preview.Visible = false;
						}
						catch(System.OutOfMemoryException Oom)
						{
							this.tvFolder.Size = this.Size;
							this.preview.Location = new Point(-100,-100);
							this.preview.Visible = false;
						}
						
					}
					else
					{
						this.tvFolder.Size = this.Size;
						this.preview.Location = new Point(-100,-100);
						this.preview.Visible = false;
					}
				}
			}
			// SelectedNode is e.Node here, and _selectPath was just set to its path, so
			// AddChildNode lists this folder. An empty folder is re-read each time it is selected.
			if (e.Node.Nodes.Count == 0 && e.Node.Tag.ToString() == "0")
				AddChildNode(tvFolder.SelectedNode);
		}

		/// <summary>
		/// With no selection, the dialog closes as Cancel. A folder selection does nothing, and the
		/// dialog stays open.
		/// </summary>
		private void miSelect_Click(object sender, System.EventArgs e)
		{
			if(this.tvFolder.SelectedNode ==null)
				this.DialogResult = DialogResult.Cancel;
			else if (this.tvFolder.SelectedNode.Tag.ToString() == "1")
			{
				//判断是否符合要求
				System.IO.FileInfo fileinfo = new FileInfo(this._selectPath);
				// Uses _selectPath, which AfterSelect set from this same node.
				if(fileinfo.Length > 204800)
				{
					MessageBox.Show(StringTable.StringTable.FileShare.FileSizeWarning, StringTable.StringTable.MessageBox.InfoCaption);
				}
				else
					this.DialogResult = DialogResult.OK;
			}
		}

		private void miClose_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

	}
}
