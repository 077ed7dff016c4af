namespace QSRClient
{
    partial class FormExtract
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormExtract));
            this.label1 = new System.Windows.Forms.Label();
            this.txtArchivePath = new System.Windows.Forms.TextBox();
            this.btnArchive = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtExtractDir = new System.Windows.Forms.TextBox();
            this.btnDestination = new System.Windows.Forms.Button();
            this.btnExtract = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.dlgFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.cboOverwrite = new System.Windows.Forms.CheckBox();
            this.btnExplorer = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // txtArchivePath
            // 
            resources.ApplyResources(this.txtArchivePath, "txtArchivePath");
            this.txtArchivePath.Name = "txtArchivePath";
            this.txtArchivePath.TextChanged += new System.EventHandler(this.txtBox_TextChanged);
            // 
            // btnArchive
            // 
            this.btnArchive.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnArchive, "btnArchive");
            this.btnArchive.Name = "btnArchive";
            this.btnArchive.UseVisualStyleBackColor = true;
            this.btnArchive.Click += new System.EventHandler(this.btnArchive_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // txtExtractDir
            // 
            resources.ApplyResources(this.txtExtractDir, "txtExtractDir");
            this.txtExtractDir.Name = "txtExtractDir";
            this.txtExtractDir.TextChanged += new System.EventHandler(this.txtBox_TextChanged);
            // 
            // btnDestination
            // 
            this.btnDestination.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnDestination, "btnDestination");
            this.btnDestination.Name = "btnDestination";
            this.btnDestination.UseVisualStyleBackColor = true;
            this.btnDestination.Click += new System.EventHandler(this.btnDestination_Click);
            // 
            // btnExtract
            // 
            resources.ApplyResources(this.btnExtract, "btnExtract");
            this.btnExtract.Name = "btnExtract";
            this.btnExtract.UseVisualStyleBackColor = true;
            this.btnExtract.Click += new System.EventHandler(this.btnExtract_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // dlgOpenFile
            // 
            resources.ApplyResources(this.dlgOpenFile, "dlgOpenFile");
            // 
            // cboOverwrite
            // 
            resources.ApplyResources(this.cboOverwrite, "cboOverwrite");
            this.cboOverwrite.Checked = true;
            this.cboOverwrite.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cboOverwrite.Name = "cboOverwrite";
            this.cboOverwrite.UseVisualStyleBackColor = true;
            // 
            // btnExplorer
            // 
            resources.ApplyResources(this.btnExplorer, "btnExplorer");
            this.btnExplorer.Name = "btnExplorer";
            this.btnExplorer.UseVisualStyleBackColor = true;
            this.btnExplorer.Click += new System.EventHandler(this.btnExplorer_Click);
            // 
            // FormExtract
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnExplorer);
            this.Controls.Add(this.cboOverwrite);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnExtract);
            this.Controls.Add(this.btnDestination);
            this.Controls.Add(this.txtExtractDir);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnArchive);
            this.Controls.Add(this.txtArchivePath);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormExtract";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormExtract_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FormExtract_DragEnter);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtArchivePath;
        private System.Windows.Forms.Button btnArchive;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtExtractDir;
        private System.Windows.Forms.Button btnDestination;
        private System.Windows.Forms.Button btnExtract;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog dlgOpenFile;
        private System.Windows.Forms.FolderBrowserDialog dlgFolderBrowser;
        private System.Windows.Forms.CheckBox cboOverwrite;
        private System.Windows.Forms.Button btnExplorer;
    }
}
