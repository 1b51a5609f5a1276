/*
 * A dialog for choosing an emotion. EmotionContainer1 sits above a status label that code keeps at
 * the bottom of the form, and the OK and Cancel menu items set DialogResult to close the dialog. A
 * caller reads SelectedEmotion once the dialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zenmevio.Client.Mobile.Utility.StringTable;

namespace Zenmevio.Client.Mobile.Utility
{
    public class SelectExpressionFrm : System.Windows.Forms.Form
    {
        int StatusHeight;
        private System.Windows.Forms.MainMenu mmExpression;
        private System.Windows.Forms.MenuItem miOK;
        private EmotionContainer EmotionContainer1;
        private MenuItem miCancel;
        public Label lblStatus;
        public string SelectedEmotion
        {
            get { return EmotionContainer1.SelectedEmotion; }
        }

        public SelectExpressionFrm()
        {
            // The label height is computed once, here, because InitPic and OnResize both depend on
            // it.
            StatusHeight = fg.helper.Scale(20);
            // InitializeComponent must run before InitPic, which uses the container and label it
            // creates.
            InitializeComponent();
            InitPic();
            // When ToolsUtility._IsPocketPCVersion is set, ToolsUtility.ipanel is disabled as the
            // dialog is built.
            if (ToolsUtility._IsPocketPCVersion)
                ToolsUtility.ipanel.Enabled = false;
            this.miCancel.Text = StringTable.StringTable.DialogButton.Cancel;
            this.miOK.Text = StringTable.StringTable.DialogButton.Select;
            this.Text = StringTable.StringTable.Windows_Form_Title + StringTable.StringTable.Emotion.Title;
        }

        private void InitPic()
        {
            EmotionContainer1.Init(StatusHeight, this);
            // The label spans the full width at the bottom edge; for example, with a client height
            // of 180 and a StatusHeight of 20, it covers y 160 to 180.
            lblStatus.Location = new Point(0, ClientRectangle.Height - StatusHeight);
            lblStatus.Size = new Size(ClientRectangle.Width, StatusHeight);
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            // Repeated on every resize so the label stays on the bottom edge.
            lblStatus.Location = new Point(0, ClientRectangle.Height - StatusHeight);
            lblStatus.Size = new Size(ClientRectangle.Width, StatusHeight);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.mmExpression = new System.Windows.Forms.MainMenu();
            this.miOK = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.EmotionContainer1 = new Zenmevio.Client.Mobile.Utility.EmotionContainer();
            this.lblStatus = new System.Windows.Forms.Label();
            // 
            // mmExpression
            // 
            this.mmExpression.MenuItems.Add(this.miOK);
            this.mmExpression.MenuItems.Add(this.miCancel);
            // 
            // miOK
            // 
            this.miOK.Click += new System.EventHandler(this.miOK_Click);
            // 
            // miCancel
            // 
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // EmotionContainer1
            // 
            this.EmotionContainer1.Location = new System.Drawing.Point(0,0);
            this.EmotionContainer1.Size = new System.Drawing.Size(176, 157);
            this.EmotionContainer1.Text = "EmotionContainer1";
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.SystemColors.Info;
            this.lblStatus.Location = new System.Drawing.Point(13, 164);
            this.lblStatus.Size = new System.Drawing.Size(162, 15);
            // 
            // SelectExpressionFrm
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.EmotionContainer1);
            this.Controls.Add(this.lblStatus);
            this.Menu = this.mmExpression;

            this.Load += new System.EventHandler(this.SelectExpressionFrm_Load);

        }
        #endregion

        private void SelectExpressionFrm_Load(object sender, System.EventArgs e)
        {
            EmotionContainer1.Focus();
        }

        private void miOK_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult on a modal form closes it with that result.
            DialogResult = DialogResult.OK;
        }

        private void miCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
