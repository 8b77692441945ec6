namespace HBModManager
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            mods = new DataGridView();
            enabledColumn = new DataGridViewCheckBoxColumn();
            nameColumn = new DataGridViewTextBoxColumn();
            authorColumn = new DataGridViewTextBoxColumn();
            versionColumn = new DataGridViewTextBoxColumn();
            updateColumn = new DataGridViewButtonColumn();
            uninstallColumn = new DataGridViewButtonColumn();
            install = new Button();
            redeploy = new Button();
            updateAll = new Button();
            uninstallAll = new Button();
            enableAll = new Button();
            disableAll = new Button();
            ((System.ComponentModel.ISupportInitialize)mods).BeginInit();
            SuspendLayout();
            // 
            // mods
            // 
            mods.AllowUserToAddRows = false;
            mods.AllowUserToDeleteRows = false;
            mods.AllowUserToResizeColumns = false;
            mods.AllowUserToResizeRows = false;
            mods.ColumnHeadersHeight = 29;
            mods.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            mods.Columns.AddRange(new DataGridViewColumn[] { enabledColumn, nameColumn, authorColumn, versionColumn, updateColumn, uninstallColumn });
            mods.Location = new Point(12, 12);
            mods.MultiSelect = false;
            mods.Name = "mods";
            mods.ReadOnly = true;
            mods.RowHeadersVisible = false;
            mods.RowHeadersWidth = 51;
            mods.RowTemplate.Height = 29;
            mods.ShowCellToolTips = false;
            mods.Size = new Size(1432, 725);
            mods.TabIndex = 0;
            mods.CellContentClick += ButtonClick;
            mods.CellStateChanged += Unselect;
            // 
            // enabledColumn
            // 
            enabledColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            enabledColumn.HeaderText = "Enabled";
            enabledColumn.MinimumWidth = 6;
            enabledColumn.Name = "enabledColumn";
            enabledColumn.ReadOnly = true;
            enabledColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            enabledColumn.Width = 92;
            // 
            // nameColumn
            // 
            nameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            nameColumn.HeaderText = "Name";
            nameColumn.MinimumWidth = 6;
            nameColumn.Name = "nameColumn";
            nameColumn.ReadOnly = true;
            // 
            // authorColumn
            // 
            authorColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            authorColumn.FillWeight = 25F;
            authorColumn.HeaderText = "Author";
            authorColumn.MinimumWidth = 6;
            authorColumn.Name = "authorColumn";
            authorColumn.ReadOnly = true;
            // 
            // versionColumn
            // 
            versionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            versionColumn.FillWeight = 10F;
            versionColumn.HeaderText = "Version";
            versionColumn.MinimumWidth = 6;
            versionColumn.Name = "versionColumn";
            versionColumn.ReadOnly = true;
            versionColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // updateColumn
            // 
            updateColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            updateColumn.HeaderText = "Update";
            updateColumn.MinimumWidth = 6;
            updateColumn.Name = "updateColumn";
            updateColumn.ReadOnly = true;
            updateColumn.Text = "";
            updateColumn.Width = 64;
            // 
            // uninstallColumn
            // 
            uninstallColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            uninstallColumn.HeaderText = "Uninstall";
            uninstallColumn.MinimumWidth = 6;
            uninstallColumn.Name = "uninstallColumn";
            uninstallColumn.ReadOnly = true;
            uninstallColumn.Width = 72;
            // 
            // install
            // 
            install.Location = new Point(12, 743);
            install.Name = "install";
            install.Size = new Size(94, 29);
            install.TabIndex = 1;
            install.Text = "Install";
            install.UseVisualStyleBackColor = true;
            install.Click += Install;
            // 
            // redeploy
            // 
            redeploy.Location = new Point(112, 743);
            redeploy.Name = "redeploy";
            redeploy.Size = new Size(94, 29);
            redeploy.TabIndex = 2;
            redeploy.Text = "Redeploy";
            redeploy.UseVisualStyleBackColor = true;
            redeploy.Click += Deploy;
            // 
            // updateAll
            // 
            updateAll.Location = new Point(212, 743);
            updateAll.Name = "updateAll";
            updateAll.Size = new Size(94, 29);
            updateAll.TabIndex = 3;
            updateAll.Text = "Update all";
            updateAll.UseVisualStyleBackColor = true;
            updateAll.Click += UpdateAll;
            // 
            // uninstallAll
            // 
            uninstallAll.Location = new Point(512, 743);
            uninstallAll.Name = "uninstallAll";
            uninstallAll.Size = new Size(94, 29);
            uninstallAll.TabIndex = 4;
            uninstallAll.Text = "Uninstall all";
            uninstallAll.UseVisualStyleBackColor = true;
            uninstallAll.Click += UninstallAll;
            // 
            // enableAll
            // 
            enableAll.Location = new Point(312, 743);
            enableAll.Name = "enableAll";
            enableAll.Size = new Size(94, 29);
            enableAll.TabIndex = 5;
            enableAll.Text = "Enable all";
            enableAll.UseVisualStyleBackColor = true;
            enableAll.Click += EnableAll;
            // 
            // disableAll
            // 
            disableAll.Location = new Point(412, 743);
            disableAll.Name = "disableAll";
            disableAll.Size = new Size(94, 29);
            disableAll.TabIndex = 6;
            disableAll.Text = "Disable all";
            disableAll.UseVisualStyleBackColor = true;
            disableAll.Click += DisableAll;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(1456, 784);
            Controls.Add(disableAll);
            Controls.Add(enableAll);
            Controls.Add(uninstallAll);
            Controls.Add(updateAll);
            Controls.Add(redeploy);
            Controls.Add(install);
            Controls.Add(mods);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Form1";
            Text = "HB Mod Manager";
            Load += Start;
            ((System.ComponentModel.ISupportInitialize)mods).EndInit();
            ResumeLayout(false);
        }

        private DataGridView mods;
        private Button install;
        private Button redeploy;
        private Button updateAll;
        private DataGridViewCheckBoxColumn enabledColumn;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn authorColumn;
        private DataGridViewTextBoxColumn versionColumn;
        private DataGridViewButtonColumn updateColumn;
        private DataGridViewButtonColumn uninstallColumn;
        private Button uninstallAll;
        private Button enableAll;
        private Button disableAll;
    }
}
